/*
 * UserLogin holds login form input as bindable properties and offers a check plus a trimmed copy
 * of the credentials.
 */
using Prism.Mvvm;
using System;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class UserLogin : BindableBase
    {
        public string UserName
        {
            get => userName;
            set
            {
                if (string.Equals(userName, value, StringComparison.Ordinal)) return;
                userName = value;
                OnPropertyChanged(nameof(UserName));
            }
        }

        public string Password
        {
            get => password;
            set
            {
                if (string.Equals(password, value, StringComparison.Ordinal)) return;
                password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        public bool RememberMe
        {
            get => rememberMe;
            set
            {
                if (rememberMe == value) return;
                rememberMe = value;
                OnPropertyChanged(nameof(RememberMe));
            }
        }

        /// <summary>
        /// Both values are trimmed before testing, so a name of "   " fails. A fresh instance fails
        /// too, since both fields start empty. RememberMe plays no part.
        /// </summary>
        public bool IsValid() => !string.IsNullOrWhiteSpace(UserName.Trim()) &&
                                 !string.IsNullOrWhiteSpace(Password.Trim());

        /// <summary>
        /// Trims each value without changing the stored properties: a user name of "  bob " comes
        /// back as "bob".
        /// </summary>
        public (string userName, string password) Get() => (UserName.Trim(), Password.Trim());

        /// <summary>
        /// Starting as empty rather than null lets IsValid and Get call Trim on a fresh instance.
        /// </summary>
        private string userName = string.Empty;
        private string password = string.Empty;
        private bool rememberMe;
    }
}
