/*
 * Holds the criteria for a history list query: an address, a country and the user's remark.
 */
using Prism.Mvvm;
using System;

namespace Lantatro.App.Models;

public class HistoryListRequest : BindableBase
{
    private string address = string.Empty;
    public string Address
    {
        get { return address; }
        set
        {
            if (string.Equals(address, value, StringComparison.Ordinal))
                return;

            address = value;
            OnPropertyChanged(nameof(Address));
        }
    }
    private string country = string.Empty;
    public string Country
    {
        get { return country; }
        set
        {
            if (string.Equals(country, value, StringComparison.Ordinal))
                return;

            country = value;
            OnPropertyChanged(nameof(Country));
        }
    }
    private string remark = string.Empty;
    public string Remark
    {
        get { return remark; }
        set
        {
            if (string.Equals(remark, value, StringComparison.Ordinal))
                return;

            remark = value;
            OnPropertyChanged(nameof(Remark));
        }
    }
}
