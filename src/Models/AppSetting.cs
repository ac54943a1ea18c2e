/*
 * User settings for the proxy app, held as a bindable object whose setters notify the UI only on
 * real changes. LoadAsync reads protected text stored under APP_SETTING through ApplicationManager
 * and deserializes it with Json.NET, falling back to a fresh Default when nothing is saved.
 * SaveAsync serializes the current public properties and writes them back under the same name, so
 * edits made after a load persist only once SaveAsync is called.
 */
using Lantatro.App.Managers;
using Newtonsoft.Json;
using Prism.Mvvm;
using System;
using System.Threading.Tasks;

namespace Lantatro.App.Models
{
    public class AppSetting : BindableBase
    {
        /// <summary>
        /// Storage name shared by load and save; renaming it makes previously saved settings
        /// unreachable, and LoadAsync then returns defaults.
        /// </summary>
        public const string APP_SETTING = ".limitproxy.settings";

        private bool _startWithWindows;
        public bool StartWithWindows
        {
            get { return _startWithWindows; }
            set
            {
                if (_startWithWindows == value) return;
                _startWithWindows = value;
                OnPropertyChanged(nameof(StartWithWindows));
            }
        }

        private bool _localAllowLan;
        public bool LocalAllowLAN
        {
            get { return _localAllowLan; }
            set
            {
                if (_localAllowLan == value) return;
                _localAllowLan = value;
                OnPropertyChanged(nameof(LocalAllowLAN));
            }
        }

        private LocalPortOption _localPortOption;
        public LocalPortOption LocalPortOption
        {
            get { return _localPortOption; }
            set
            {
                // Enum values compare by value, so assigning the same option again raises no
                // notification.
                if (_localPortOption == value) return;
                _localPortOption = value;
                OnPropertyChanged(nameof(LocalPortOption));
            }
        }

        private int _localPort;
        public int LocalPort
        {
            get { return _localPort; }
            set
            {
                if (_localPort == value) return;
                _localPort = value;
                OnPropertyChanged(nameof(LocalPort));
            }
        }

        private AuthType _authType;
        public AuthType AuthType
        {
            get { return _authType; }
            set
            {
                if (_authType == value) return;
                _authType = value;
                OnPropertyChanged(nameof(AuthType));
            }
        }

        private string _username;
        public string Username
        {
            get { return _username; }
            set
            {
                if (string.Equals(_username, value)) return;
                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value)) return;
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        private bool _changeTimeZone;
        public bool ChangeTimeZone
        {
            get { return _changeTimeZone; }
            set
            {
                if (_changeTimeZone == value) return;
                _changeTimeZone = value;
                OnPropertyChanged(nameof(ChangeTimeZone));
            }
        }
        private bool _enableSystemProxy;
        public bool EnableSystemProxy
        {
            get { return _enableSystemProxy; }
            set
            {
                if (_enableSystemProxy == value) return;
                _enableSystemProxy = value;
                OnPropertyChanged(nameof(EnableSystemProxy));
            }
        }

        private bool _forwardAllowLAN;
        public bool ForwardAllowLAN
        {
            get { return _forwardAllowLAN; }
            set
            {
                if (_forwardAllowLAN == value) return;
                _forwardAllowLAN = value;
                OnPropertyChanged(nameof(ForwardAllowLAN));
            }
        }

        private int _forwardPortStart;
        public int ForwardPortStart
        {
            get { return _forwardPortStart; }
            set
            {
                if (_forwardPortStart == value) return;
                _forwardPortStart = value;
                OnPropertyChanged(nameof(ForwardPortStart));
            }
        }

        private int _forwardPortEnd;
        public int ForwardPortEnd
        {
            get { return _forwardPortEnd; }
            set
            {
                if (_forwardPortEnd == value) return;
                _forwardPortEnd = value;
                OnPropertyChanged(nameof(ForwardPortEnd));
            }
        }

        private bool _enableHttpApi;
        public bool EnableHttpApi
        {
            get { return _enableHttpApi; }
            set
            {
                if (_enableHttpApi == value) return;
                _enableHttpApi = value;
                OnPropertyChanged(nameof(EnableHttpApi));
            }
        }

        /// <summary>
        /// Kept as a string; no parsing or address validation happens on assignment.
        /// </summary>
        private string _httpApiAddress;
        public string HttpApiAddress
        {
            get { return _httpApiAddress; }
            set
            {
                if (string.Equals(_httpApiAddress, value)) return;
                _httpApiAddress = value;
                OnPropertyChanged(nameof(HttpApiAddress));
            }
        }

        private int _httpApiPort;
        public int HttpApiPort
        {
            get { return _httpApiPort; }
            set
            {
                if (_httpApiPort == value) return;
                _httpApiPort = value;
                OnPropertyChanged(nameof(HttpApiPort));
            }
        }

        /// <summary>
        /// Expression-bodied, so every read builds a new instance, and callers may change the one
        /// they get without affecting later reads of Default. Username and Password are filled even
        /// though AuthType is None.
        /// </summary>
        public static AppSetting Default =>
            new AppSetting
            {
                StartWithWindows = false,
                LocalAllowLAN = true,
                LocalPortOption = LocalPortOption.Custom,
                LocalPort = 1880,
                AuthType = AuthType.None,
                Username = "admin",
                Password = "Abc123",

                ChangeTimeZone = false,
                EnableSystemProxy = true,

                ForwardAllowLAN = false,
                ForwardPortStart = 5000,
                ForwardPortEnd = 5005,

                EnableHttpApi = false,
                HttpApiAddress = "127.0.0.1",
                HttpApiPort = 8088
            };

        /// <summary>
        /// Null or empty stored text yields Default. Otherwise the values come only from the JSON:
        /// a property missing from it keeps its type's zero value (false, 0 or null), not its
        /// Default value, because deserialization starts from a new AppSetting rather than from
        /// Default.
        /// </summary>
        public static async Task<AppSetting> LoadAsync()
        {
            var contents = await ApplicationManager.LoadProtectTextAsync(APP_SETTING);
            if (!string.IsNullOrEmpty(contents))
            {
                // Json.NET assigns through the public setters, so each property raises
                // PropertyChanged, which has no subscribers yet on the new object.
                var settings = JsonConvert.DeserializeObject<AppSetting>(contents);
                return settings;
            }

            // A new instance is returned each time, so the caller owns it and can save it as the
            // first stored settings.
            return Default;
        }

        public async Task SaveAsync()
        {
            // Serializes every public instance property, Password included; the static Default and
            // the APP_SETTING constant are not part of the JSON.
            var json = JsonConvert.SerializeObject(this);
            await ApplicationManager.SaveProtectTextAsync(json, APP_SETTING);
        }
    }
}
