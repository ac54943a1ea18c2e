namespace Lantatro.App.Models
{
    public enum AuthType
    {
        None,
        Password
    }
}
