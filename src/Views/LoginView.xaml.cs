using Lantatro.App.ViewModels;

namespace Lantatro.App.Views;

/// <summary>
///     LoginView.xaml 的交互逻辑
/// </summary>
public partial class LoginView
{
    public LoginView()
    {
        InitializeComponent();
        // The login screen loads: clear the token, check the network, fill the remembered secret.
        Loaded += (_, _) => (DataContext as AuthViewModel)?.LoadCommand.Execute();
    }
}
