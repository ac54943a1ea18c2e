/*
 * Holds one proxy's connection settings, credentials, geolocation, network provider and live
 * connection figures as change-notifying properties. Every setter follows the same path: it
 * compares the incoming value with the stored one and returns early when they match. Otherwise it
 * stores the value and calls the base class's OnPropertyChanged with the property name. Text
 * properties compare with ordinal string equality, numbers with object.Equals, and the status with
 * ==. ToString flattens the address and location fields into one tab-separated line.
 */
using Lantatro.App.AbpModels;
using System;

namespace Lantatro.App.Models;

/// <summary>
/// Identity comes from the Guid-keyed base class. Every property here is nullable except
/// ProxyStatus, so an unset value reads as null rather than zero or an empty string.
/// </summary>
public class Proxy : Entity<Guid>
{
    private string? proxyName;
    public string? ProxyName//代理名称
    {
        get { return proxyName; }
        set
        {
            // Ordinal comparison is exact and culture-blind: changing "node1" to "NODE1" counts as
            // a change and raises a notification. Null and an empty string are also treated as
            // different values.
            if (string.Equals(proxyName, value, StringComparison.Ordinal))
                return;

            proxyName = value;
            OnPropertyChanged(nameof(ProxyName));
        }
    }
    private string? proxyType;
    public string? ProxyType//代理类型  socks/http
    {
        get { return proxyType; }
        set
        {
            if (string.Equals(proxyType, value, StringComparison.Ordinal))
                return;

            proxyType = value;
            OnPropertyChanged(nameof(ProxyType));
        }
    }

    private string? hostAddress;
    public string? HostAddress//主机IP
    {
        get { return hostAddress; }
        set
        {
            if (string.Equals(hostAddress, value, StringComparison.Ordinal))
                return;

            hostAddress = value;
            OnPropertyChanged(nameof(HostAddress));
        }
    }
    private string? userName;
    public string? UserName//用户名
    {
        get { return userName; }
        set
        {
            if (string.Equals(userName, value, StringComparison.Ordinal))
                return;

            userName = value;
            OnPropertyChanged(nameof(UserName));
        }
    }
    private string? password;
    public string? Password//密码
    {
        get { return password; }
        set
        {
            if (string.Equals(password, value, StringComparison.Ordinal))
                return;

            password = value;
            OnPropertyChanged(nameof(Password));
        }
    }
    private string? realAddress;
    public string? RealAddress//代理服务器地址
    {
        get { return realAddress; }
        set
        {
            if (string.Equals(realAddress, value, StringComparison.Ordinal))
                return;

            realAddress = value;
            OnPropertyChanged(nameof(RealAddress));
        }
    }
    private string? country;
    public string? Country//代理出口国家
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
    private string? alpha2Code;
    /// <summary>
    /// Like every text property here, the code is stored as given, with no check of its length or
    /// case. So "us" and "US" are both accepted and count as different values.
    /// </summary>
    public string? Alpha2Code//国家代码2ascii
    {
        get { return alpha2Code; }
        set
        {
            if (string.Equals(alpha2Code, value, StringComparison.Ordinal))
                return;

            alpha2Code = value;
            OnPropertyChanged(nameof(Alpha2Code));
        }
    }
    private string? alpha3Code;
    public string? Alpha3Code//国家代码3ascii
    {
        get { return alpha3Code; }
        set
        {
            if (string.Equals(alpha3Code, value, StringComparison.Ordinal))
                return;

            alpha3Code = value;
            OnPropertyChanged(nameof(Alpha3Code));
        }
    }
    private string? region;
    public string? Region//省州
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
    private string? city;
    public string? City//市区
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
    private string? zipCode;
    public string? ZipCode//邮编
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
    private string? currency;
    public string? Currency//货币
    {
        get { return currency; }
        set
        {
            if (string.Equals(currency, value, StringComparison.Ordinal))
                return;

            currency = value;
            OnPropertyChanged(nameof(Currency));
        }
    }
    private string? timeZone;
    public string? TimeZone//标准时区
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
    private string? iSP;
    public string? ISP//服务商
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
    private string? aSNumber;
    public string? ASNumber//AS号
    {
        get { return aSNumber; }
        set
        {
            if (string.Equals(aSNumber, value, StringComparison.Ordinal))
                return;

            aSNumber = value;
            OnPropertyChanged(nameof(ASNumber));
        }
    }
    private string? aSName;
    public string? ASName//AS组织名
    {
        get { return aSName; }
        set
        {
            if (string.Equals(aSName, value, StringComparison.Ordinal))
                return;

            aSName = value;
            OnPropertyChanged(nameof(ASName));
        }
    }
    private string? remark;
    public string? Remark//备注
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
    private int? port;
    public int? Port//代理端口
    {
        get { return port; }
        set
        {
            // object.Equals boxes both nullable values. Null against null is equal and returns
            // early, and 8080 against 8080 is equal too. Null against 0 is a change, so only real
            // changes notify.
            if (Equals(Port, value))
                return;

            port = value;
            OnPropertyChanged(nameof(Port));
        }
    }
    private double? latitude;
    public double? Latitude//纬度
    {
        get { return latitude; }
        set
        {
            // Double.Equals treats NaN as equal to NaN and 0.0 as equal to -0.0. So assigning NaN
            // twice notifies only once, and switching between the two zeros never notifies.
            if (Equals(Latitude, value))
                return;

            latitude = value;
            OnPropertyChanged(nameof(Latitude));
        }
    }
    private double? longitude;
    public double? Longitude//经度
    {
        get { return longitude; }
        set
        {
            if (Equals(Longitude, value))
                return;

            longitude = value;
            OnPropertyChanged(nameof(Longitude));
        }
    }

    private long? offset;
    /// <summary>
    /// Held as long?, so an int assigned here widens implicitly. The same boxed comparison as Port
    /// then decides whether to notify.
    /// </summary>
    public long? Offset//时区偏移
    {
        get { return offset; }
        set
        {
            if (Equals(Offset, value))
                return;

            offset = value;
            OnPropertyChanged(nameof(Offset));
        }
    }
    private int? active;
    public int? Active//活跃连接数
    {
        get { return active; }
        set
        {
            // Writing the same count again returns early, so refreshing unchanged live figures
            // raises no change notification for this property.
            if (Equals(Active, value))
                return;

            active = value;
            OnPropertyChanged(nameof(Active));
        }
    }
    private int? pending;
    public int? Pending//等待连接数
    {
        get { return pending; }
        set
        {
            if (Equals(Pending, value))
                return;

            pending = value;
            OnPropertyChanged(nameof(Pending));
        }
    }
    private int? duration;
    public int? Duration//连接时长
    {
        get { return duration; }
        set
        {
            if (Equals(Duration, value))
                return;

            duration = value;
            OnPropertyChanged(nameof(Duration));
        }
    }
    private int? ping;
    public int? Ping//延迟
    {
        get { return ping; }
        set
        {
            if (Equals(Ping, value))
                return;

            ping = value;
            OnPropertyChanged(nameof(Ping));
        }
    }
    private ProxyStatus proxyStatus;
    public ProxyStatus ProxyStatus//代理状态
    {
        get { return proxyStatus; }
        set
        {
            // The status is compared with == rather than Equals. Reassigning the current status
            // does nothing.
            if (proxyStatus == value)
                return;

            proxyStatus = value;
            OnPropertyChanged(nameof(ProxyStatus));
        }
    }

    public override string? ToString()
    {
        return $"{RealAddress}\t{Country}\t{Region}\t{City}\t{ZipCode}\t{ISP}";
    }
}
