namespace Lantatro.App.Enums
{
    /// <summary>
    ///     视图区域名称
    /// </summary>
    public static class Regions
    {
        public const string ShellRegion = "ShellRegion";
        public const string AuthRegion = "AuthRegion";
        public const string MainRegion = "MainRegion";
    }
}
