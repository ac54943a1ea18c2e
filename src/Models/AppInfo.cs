/*
 * Plain holder for an application's path and name, with no validation.
 */
namespace Lantatro.App.Models
{
    public class AppInfo
    {
        public string Path { get; set; }
        public string Name { get; set; }
    }
}
