/*
 * A new account as the register form fills it. The user name takes 3 to 32 letters, digits or
 * underscores; the password 6 to 32 characters with at least one letter and one digit; the email
 * one @ with a dotted domain after it. IsValid also needs the agreement.
 */
using Prism.Mvvm;
using System;
using System.Text.RegularExpressions;

// ReSharper disable once CheckNamespace
namespace Lantatro.App.Models
{
    public class UserCreate : BindableBase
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

        public string Email
        {
            get => email;
            set
            {
                if (string.Equals(email, value, StringComparison.Ordinal)) return;
                email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public bool IsAgree
        {
            get => isAgree;
            set
            {
                if (isAgree == value) return;
                isAgree = value;
                OnPropertyChanged(nameof(IsAgree));
            }
        }

        public bool IsValidUserName() => Regex.IsMatch(UserName ?? string.Empty, @"^\w{3,32}$", RegexOptions.ECMAScript);

        public bool IsValidPassword() => Regex.IsMatch(Password ?? string.Empty, @"^(?=.*[A-Za-z])(?=.*\d).{6,32}$");

        public bool IsValidEmail() => Regex.IsMatch(Email ?? string.Empty, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public bool IsValid() => IsValidUserName() && IsValidPassword() && IsValidEmail() && IsAgree;

        public void Reset()
        {
            UserName = Password = Email = string.Empty;
            IsAgree = false;
        }

        private string userName = string.Empty;
        private string password = string.Empty;
        private string email = string.Empty;
        private bool isAgree;
    }
}
