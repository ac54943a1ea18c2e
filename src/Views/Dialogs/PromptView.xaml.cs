using System.Windows.Controls;

namespace Lantatro.App.Views.Dialogs;

/// <summary>
/// PromptView.xaml 的交互逻辑
/// </summary>
public partial class PromptView : Border
{
    public PromptView()
    {
        InitializeComponent();
    }
}
