namespace Lantatro.App.Models
{
    public enum ProxyStatus
    {
        New,
        Online,
        Offline,
        Other
    }
}
