/*
 * Holds a user's account name, email, first name, surname and phone number as Prism bindable
 * properties that all start as null. Each setter skips equal values by ordinal comparison.
 * Otherwise it stores the value and raises PropertyChanged with the property's name.
 */
using Prism.Mvvm;
using System;

namespace Lantatro.App.Models;

public class UserProfile : BindableBase
{
    private string? userName;
    public string? UserName
    {
        get { return userName; }
        set
        {
            // Ordinal comparison is exact: changing "user1" to "USER1" counts as a change, while
            // assigning the same text again raises nothing.
            if (string.Equals(userName, value, StringComparison.Ordinal))
                return;

            userName = value;
            OnPropertyChanged(nameof(UserName));
        }
    }
    private string? email;
    public string? Email
    {
        get { return email; }
        set
        {
            // Stored exactly as given, with no format check here.
            if (string.Equals(email, value, StringComparison.Ordinal))
                return;

            email = value;
            OnPropertyChanged(nameof(Email));
        }
    }
    private string? name;
    public string? Name
    {
        get { return name; }
        set
        {
            if (string.Equals(name, value, StringComparison.Ordinal))
                return;

            name = value;
            OnPropertyChanged(nameof(Name));
        }
    }
    private string? surname;
    public string? Surname
    {
        get { return surname; }
        set
        {
            if (string.Equals(surname, value, StringComparison.Ordinal))
                return;

            surname = value;
            OnPropertyChanged(nameof(Surname));
        }
    }
    private string? phoneNumber;
    public string? PhoneNumber
    {
        get { return phoneNumber; }
        set
        {
            if (string.Equals(phoneNumber, value, StringComparison.Ordinal))
                return;

            phoneNumber = value;
            OnPropertyChanged(nameof(PhoneNumber));
        }
    }
}
