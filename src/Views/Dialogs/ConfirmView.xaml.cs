using System.Windows.Controls;

namespace Lantatro.App.Views.Dialogs;

/// <summary>
/// ConfirmView.xaml 的交互逻辑
/// </summary>
public partial class ConfirmView : Border
{
    public ConfirmView()
    {
        InitializeComponent();
    }
}
