namespace Lantatro.App.Models
{
    public enum LocalPortOption
    {
        Custom,
        Random
    }
}
