using System.Windows.Controls;

namespace Lantatro.App.Views.Dialogs;

/// <summary>
/// AlertView.xaml 的交互逻辑
/// </summary>
public partial class AlertView : Border
{
    public AlertView()
    {
        InitializeComponent();
    }
}
