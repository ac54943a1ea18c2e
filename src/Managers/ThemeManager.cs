/*
 * The Light and Dark themes. The user's choice is kept as protected text; changing the theme swaps
 * its dictionary of brushes into the application's resources.
 */
namespace Lantatro.App.Managers
{
    public static class ThemeManager
    {
        private const string USER_THEME = ".limitproxy.theme";
        private const string THEME_FOLDER = "/Resources/Themes/";

        public static string GetUserTheme()
        {
            return ApplicationManager.LoadProtectTextAsync(USER_THEME).GetAwaiter().GetResult() == "Dark" ? "Dark" : "Light";
        }

        public static void SaveUserTheme(string theme)
        {
            ApplicationManager.SaveProtectTextAsync(theme, USER_THEME).GetAwaiter().GetResult();
        }

        public static void Change(System.Windows.ResourceDictionary resources, string theme)
        {
            LocalizationManager.Swap(resources, THEME_FOLDER, $"{THEME_FOLDER}{theme}.xaml");
        }
    }
}
