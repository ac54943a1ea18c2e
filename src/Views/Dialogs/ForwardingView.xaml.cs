using System.Windows.Controls;

namespace Lantatro.App.Views.Dialogs;

/// <summary>
/// ForwardingView.xaml 的交互逻辑
/// </summary>
public partial class ForwardingView : Border
{
    public ForwardingView()
    {
        InitializeComponent();
    }
}
