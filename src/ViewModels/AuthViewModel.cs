/*
 * Drives the login and registration screens. Commands bound from the views call into
 * IdentityManager for network checks, credential storage, token handling and account creation, and
 * failures are reported through localized dialogs. Load clears any stored token, waits until the
 * network check passes, then fills the login form from saved credentials. A successful login saves
 * the token, navigates the shell region to the main view and publishes LoggedEvent. IsLogging and
 * IsRegistering stop a second click from starting a parallel attempt while one is pending, and
 * IsLoading is raised and lowered together with them for the UI.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using Lantatro.App.AbpModels;
using Lantatro.App.Enums;
using Lantatro.App.Events;
using Lantatro.App.Managers;
using Lantatro.App.Models;
using Lantatro.App.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Regions;
using Serilog;

namespace Lantatro.App.ViewModels;

public class AuthViewModel : BindableBase
{
    private readonly IRegionManager _regionManager;
    private readonly IdentityManager _identityManager;
    private readonly I18nService _i18n;
    private readonly IEventAggregator _eventAggregator;
    private readonly DialogManager _dialog;

    #region
    /// <summary>
    /// IsLoading is set together with whichever of IsLogging or IsRegistering is active, and it is
    /// cleared with it.
    /// </summary>
    private bool _isLoading;
    private bool _isLogging;
    private bool _isRegistering;
    /// <summary>
    /// Both form models start as empty instances, so bindings have an object from construction
    /// onward.
    /// </summary>
    private UserLogin _userLogin = new();
    private UserCreate _userCreate = new();
    private DelegateCommand<string> _switchViewCommand;

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading == value) return;
            _isLoading = value;
            RaisePropertyChanged(nameof(IsLoading));
        }
    }
    public bool IsLogging
    {
        get => _isLogging;
        set
        {
            if (_isLogging == value) return;
            _isLogging = value;
            RaisePropertyChanged(nameof(IsLogging));
        }
    }
    public bool IsRegistering
    {
        get => _isRegistering;
        set
        {
            if (_isRegistering == value) return;
            _isRegistering = value;
            RaisePropertyChanged(nameof(IsRegistering));
        }
    }
    public UserLogin UserLogin
    {
        get => _userLogin;
        set
        {
            if (Equals(_userLogin, value)) return;
            _userLogin = value;
            RaisePropertyChanged(nameof(UserLogin));
        }
    }
    public UserCreate UserCreate
    {
        get => _userCreate;
        set
        {
            if (Equals(_userCreate, value)) return;
            _userCreate = value;
            RaisePropertyChanged(nameof(UserCreate));
        }
    }
    public DelegateCommand LoadCommand { get; }
    public DelegateCommand LoginCommand { get; }
    public DelegateCommand RegisterCommand { get; }
    public DelegateCommand ClearCommand { get; }
    public DelegateCommand ForgetCommand { get; }
    public DelegateCommand<string> SwitchViewCommand
    {
        get { return _switchViewCommand; }
        set
        {
            if (Equals(SwitchViewCommand, value)) return;
            _switchViewCommand = value;
            RaisePropertyChanged(nameof(SwitchViewCommand));
        }
    }
    #endregion

    /// <summary>
    /// Address that Forget opens with the shell's default handler.
    /// </summary>
    private const string FORGET_URL = "https://www.bing.com/";

    public AuthViewModel(
        IRegionManager regionManager,
        IdentityManager identityManager,
        I18nService i18n,
        IEventAggregator eventAggregator,
        DialogManager dialog)
    {
        _regionManager = regionManager;
        _identityManager = identityManager;
        _i18n = i18n;
        _eventAggregator = eventAggregator;
        _dialog = dialog;

        // DelegateCommand takes a plain Action, so the async handlers below are async void and
        // cannot be awaited by the command.
        LoadCommand = new(Load);
        LoginCommand = new(Login);
        RegisterCommand = new(Register);
        ClearCommand = new(Clear);
        ForgetCommand = new(Forget);
        SwitchViewCommand = new(SwitchView);
    }

    /// <summary>
    /// Shorthand for dialog texts given as resource keys; a missing key yields an empty string.
    /// </summary>
    private string L(string key, params object[] args)
    {
        return _i18n.L(key, args);
    }

    /// <summary>
    /// The order matters. The stored token is cleared first, and saved credentials are filled in
    /// only after CheckNetworkAsync returns, which happens only after a successful check.
    /// </summary>
    private async void Load()
    {
        await IdentityManager.ClearJwtTokenAsync();
        await CheckNetworkAsync();
        await LoadUserSecretAsync();
    }

    private async void Login()
    {
        // Re-entry guard: a second click while a login is pending returns at once.
        if (IsLogging) return;
        IsLoading = IsLogging = true;
        (var username, var password) = UserLogin.Get();
        if (!UserLogin.IsValid())
        {
            // Each failure branch clears both flags before awaiting its dialog, so the form can be
            // used again. The success branch leaves them set.
            IsLoading = IsLogging = false;
            await _dialog.ErrorAsync(
                L("Text.Auth.Login.Dialog.CantEmpty.Title"),
                L("Text.Auth.Login.Dialog.CantEmpty.Content"));
            return;
        }

        // A null token is treated as a failed login and shows the LoginFailed dialog.
        JwtToken jwtToken = await _identityManager.AuthorizeAsync(username, password);
        if (jwtToken == null)
        {
            IsLoading = IsLogging = false;
            await _dialog.ErrorAsync(
                L("Text.Auth.Login.Dialog.LoginFailed.Title"),
                L("Text.Auth.Login.Dialog.LoginFailed.Content"));
            return;
        }

        // With RememberMe on, the pair is stored so LoadUserSecretAsync can refill it next time.
        // Otherwise any pair saved earlier is removed.
        if (UserLogin.RememberMe)
        {
            await IdentityManager.SaveUserSecretAsync(username, password);
        }
        else
        {
            await IdentityManager.ClearUserSecretAsync();
        }

        try
        {
            // Saving the token is the only step here wrapped in try. An exception shows the
            // SaveFailed dialog and stops before navigation.
            await IdentityManager.SaveJwtTokenAsync(jwtToken);
        }
        catch (Exception)
        {
            IsLoading = IsLogging = false;
            await _dialog.ErrorAsync(
                L("Text.Auth.Login.Dialog.SaveFailed.Title"),
                L("Text.Auth.Login.Dialog.SaveFailed.Content"));
            return;
        }

        // InitializeJwtTokenAsync must report success before the shell switches to MainView.
        // LoggedEvent is published only then, and ShellView uses it to minimize instead of
        // closing.
        if (await _identityManager.InitializeJwtTokenAsync())
        {
            _regionManager.RequestNavigate(Regions.ShellRegion, nameof(Views.MainView));
            _eventAggregator.GetEvent<LoggedEvent>().Publish();
        }
        else
        {
            IsLoading = IsLogging = false;
            await _dialog.ErrorAsync(
                L("Text.Auth.Login.Dialog.LoadAuthInfo.Title"),
                L("Text.Auth.Login.Dialog.LoadAuthInfo.Content"));
        }
    }

    private async void Register()
    {
        if (IsRegistering) return;
        IsLoading = IsRegistering = true;
        // Valid input is sent to the server. Invalid input falls through to the per-field checks
        // below.
        if (UserCreate.IsValid())
        {
            try
            {
                // An exception shows the Error dialog, which is separate from the Failed dialog
                // shown for a false result.
                var result = await _identityManager.UserCreateAsync(UserCreate);
                if (result)
                {
                    await _dialog.InfoAsync(
                        L("Text.Auth.Register.Dialog.Create.Success.Title"),
                        L("Text.Auth.Register.Dialog.Create.Success.Content"));
                    // On success the form is reset and the auth region goes back to the login
                    // view.
                    UserCreate.Reset();
                    _regionManager.RequestNavigate(Regions.AuthRegion, nameof(Views.LoginView));
                }
                else
                {
                    await _dialog.ErrorAsync(
                        L("Text.Auth.Register.Dialog.Create.Failed.Title"),
                        L("Text.Auth.Register.Dialog.Create.Failed.Content"));
                }
            }
            catch (Exception)
            {
                await _dialog.ErrorAsync(
                    L("Text.Auth.Register.Dialog.Create.Error.Title"),
                    L("Text.Auth.Register.Dialog.Create.Error.Content"));
            }
            // On this path the flags are cleared only after the awaited dialog call.
            IsLoading = IsRegistering = false;
            return;
        }

        IsLoading = IsRegistering = false;
        // Only the first failing check shows a dialog, in this order: user name, password, email,
        // then agreement. For example, if both the user name and the email fail their checks, only
        // the InvalidUserName dialog appears.
        if (!UserCreate.IsValidUserName())
        {
            await _dialog.ErrorAsync(
                L("Text.Auth.Register.Dialog.InvalidUserName.Title"),
                L("Text.Auth.Register.Dialog.InvalidUserName.Content"));
        }
        else if (!UserCreate.IsValidPassword())
        {
            await _dialog.ErrorAsync(
                L("Text.Auth.Register.Dialog.InvalidPassword.Title"),
                L("Text.Auth.Register.Dialog.InvalidPassword.Content"));
        }
        else if (!UserCreate.IsValidEmail())
        {
            await _dialog.ErrorAsync(
                L("Text.Auth.Register.Dialog.InvalidEmail.Title"),
                L("Text.Auth.Register.Dialog.InvalidEmail.Content"));
        }
        else if (!UserCreate.IsAgree)
        {
            await _dialog.ErrorAsync(
                L("Text.Auth.Register.Dialog.Agreement.Title"),
                L("Text.Auth.Register.Dialog.Agreement.Content"));
        }
    }

    private async void Clear()
    {
        // Empties the form and removes the saved credentials and the stored token, so the next
        // Load finds nothing to refill.
        UserLogin.UserName = UserLogin.Password = string.Empty;
        UserLogin.RememberMe = false;
        await IdentityManager.ClearUserSecretAsync();
        await IdentityManager.ClearJwtTokenAsync();
    }

    private void SwitchView(string view)
    {
        // The command parameter is the navigation target name within the auth region.
        _regionManager.RequestNavigate(Regions.AuthRegion, view);
    }

    private async void Forget()
    {
        // The process starts on the thread pool. A failure is only logged, and no dialog is shown.
        await Task.Run(() =>
        {
            try
            {
                // UseShellExecute makes the address open with its default handler instead of being
                // run as an executable.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(FORGET_URL) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Log.Error("Failed to open the reset password page: " + ex.Message);
            }
        });
    }

    private async Task LoadUserSecretAsync()
    {
        (var username, var password) = await IdentityManager.LoadUserSecretAsync();
        // Null values from storage become empty strings. RememberMe is turned on if either value
        // is non-empty: a saved user name with no password still ticks it. When both are empty,
        // RememberMe is left as it was.
        UserLogin.UserName = username ?? string.Empty;
        UserLogin.Password = password ?? string.Empty;
        if (!(string.IsNullOrEmpty(UserLogin.UserName) && string.IsNullOrEmpty(UserLogin.Password)))
        {
            UserLogin.RememberMe = true;
        }
    }

    private async Task CheckNetworkAsync()
    {
        // Retries with a one-second pause after each error dialog and has no exit other than
        // success, so Load does not continue until the check returns true.
        while (true)
        {
            var result = await _identityManager.CheckNetworkAsync();
            if (result)
            {
                break;
            }
            else
            {
                await _dialog.ErrorAsync(
                    L("Text.Auth.Login.Dialog.NetworkError.Title"),
                    L("Text.Auth.Login.Dialog.NetworkError.Content"));
                await Task.Delay(1000);
            }
        }
    }
}
