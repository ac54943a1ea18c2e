/*
 * Holds the criteria for a proxy list query: an address plus location, time zone and provider
 * fields. Each setter compares the new text ordinally with the stored one. When they differ, it
 * stores the text and calls Prism's OnPropertyChanged, so anything bound to or listening on the
 * request sees the change.
 */
using Prism.Mvvm;
using System;

namespace Lantatro.App.Models;

public class ProxyListRequest : BindableBase
{
    /// <summary>
    /// Every criterion starts as an empty string rather than null, so a fresh request reads "" for
    /// each field until it is set. Assigning null afterwards still counts as a change, because
    /// string.Equals treats "" and null as different.
    /// </summary>
    private string address = string.Empty;
    public string Address
    {
        get { return address; }
        set
        {
            // Repeating the same text, such as "Berlin" over "Berlin", returns early and raises
            // nothing.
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
    private string region = string.Empty;
    public string Region
    {
        get { return region; }
        set
        {
            if (string.Equals(region, value, StringComparison.Ordinal))
                return;

            region = value;
            OnPropertyChanged(nameof(Region));
        }
    }
    private string city = string.Empty;
    public string City
    {
        get { return city; }
        set
        {
            if (string.Equals(city, value, StringComparison.Ordinal))
                return;

            city = value;
            OnPropertyChanged(nameof(City));
        }
    }
    private string zipCode = string.Empty;
    public string ZipCode
    {
        get { return zipCode; }
        set
        {
            if (string.Equals(zipCode, value, StringComparison.Ordinal))
                return;

            zipCode = value;
            OnPropertyChanged(nameof(ZipCode));
        }
    }
    private string timeZone = string.Empty;
    public string TimeZone
    {
        get { return timeZone; }
        set
        {
            if (string.Equals(timeZone, value, StringComparison.Ordinal))
                return;

            timeZone = value;
            OnPropertyChanged(nameof(TimeZone));
        }
    }
    private string iSP = string.Empty;
    public string ISP
    {
        get { return iSP; }
        set
        {
            if (string.Equals(iSP, value, StringComparison.Ordinal))
                return;

            iSP = value;
            OnPropertyChanged(nameof(ISP));
        }
    }


}
