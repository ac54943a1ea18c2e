/*
 * View model for the main window. It subscribes to LoggedEvent in the constructor. When the event
 * fires, it marks the user as logged in, then loads the profile from the HTTP API and after that
 * the identity role, one after the other. LogoutCommand asks for confirmation and closes the whole
 * application if the user agrees.
 */
using Lantatro.App.Events;
using Lantatro.App.Managers;
using Lantatro.App.Models;
using Lantatro.App.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System.Windows;

namespace Lantatro.App.ViewModels
{
    public class ShellViewModel : BindableBase
    {
        private readonly LoggedEvent _loggedEvent;
        private readonly HttpApiManager _httpApi;
        private readonly DialogManager _dialog;
        private readonly I18nService _i18n;

        private bool _isLogged;
        public bool IsLogged
        {
            get => _isLogged;
            set => SetProperty(ref _isLogged, value);
        }

        private UserProfile _profile;
        public UserProfile Profile
        {
            get => _profile;
            set => SetProperty(ref _profile, value);
        }

        private string _role;
        public string Role
        {
            get => _role;
            set => SetProperty(ref _role, value);
        }

        public DelegateCommand BuyingProxyCommand { get; }
        public DelegateCommand ChangePasswordCommand { get; }
        public DelegateCommand LogoutCommand { get; }

        public ShellViewModel(IEventAggregator eventAggregator, HttpApiManager httpApi, DialogManager dialog, I18nService i18N)
        {
            _httpApi = httpApi;
            _dialog = dialog;
            _i18n = i18N;
            _loggedEvent = eventAggregator.GetEvent<LoggedEvent>();
            BuyingProxyCommand = new DelegateCommand(BuyingProxy);
            ChangePasswordCommand = new DelegateCommand(ChangePassword);
            LogoutCommand = new DelegateCommand(Logout);
            Subscribe();
        }

        private void BuyingProxy()
        {
        }

        private void ChangePassword()
        {
        }

        /// <summary>
        /// Declared async void so it fits DelegateCommand's Action. Application.Current.Shutdown
        /// runs only when ConfirmAsync returns true.
        /// </summary>
        private async void Logout()
        {
            if (await _dialog.ConfirmAsync(_i18n.L("Text.Auth.Login.Dialog.Logout.Title"), _i18n.L("Text.Auth.Login.Dialog.Logout.Content")))
            {
                Application.Current.Shutdown();
            }
        }

        private void Subscribe()
        {
            _loggedEvent.Subscribe(OnLogged);
        }

        private async void OnLogged()
        {
            // IsLogged is set before either request, so it is already true while Profile and Role
            // still hold their earlier values, null at first.
            IsLogged = true;
            Profile = await _httpApi.GetUserProfileAsync();
            // The role is fetched only after the profile request finishes; a failure in the first
            // await skips it.
            Role = await IdentityManager.GetIdentityRoleAsync();
        }
    }
}
