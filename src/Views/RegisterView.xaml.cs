
namespace Lantatro.App.Views;

/// <summary>
///     RegisterView.xaml 的交互逻辑
/// </summary>
public partial class RegisterView
{
    public RegisterView()
    {
        InitializeComponent();
    }
}
