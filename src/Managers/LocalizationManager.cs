/*
 * The languages the program speaks. The user's choice is kept as protected text; loading a
 * language swaps its dictionary of Text.* strings into the application's resources.
 */
using Lantatro.App.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Lantatro.App.Managers
{
    public static class LocalizationManager
    {
        private const string USER_LANGUAGE = ".limitproxy.language";
        private const string LANGUAGE_FOLDER = "/Resources/Languages/";

        public static Language[] Languages { get; } =
        {
            new Language { Code = "en-US", Name = "English" },
            new Language { Code = "zh-CN", Name = "简体中文" }
        };

        /// <summary>
        /// The saved language, else the one of the system's culture, else English. The protected
        /// text is read synchronously, so the task is complete on return.
        /// </summary>
        public static Language GetUserLanguage()
        {
            var code = ApplicationManager.LoadProtectTextAsync(USER_LANGUAGE).GetAwaiter().GetResult() ?? CultureInfo.CurrentUICulture.Name;
            return Languages.FirstOrDefault(x => x.Code == code) ?? Languages[0];
        }

        public static void SaveUserLanguage(Language language)
        {
            ApplicationManager.SaveProtectTextAsync(language.Code, USER_LANGUAGE).GetAwaiter().GetResult();
        }

        public static void LoadLocalizationResource(ResourceDictionary resources, Language language)
        {
            Swap(resources, LANGUAGE_FOLDER, $"{LANGUAGE_FOLDER}{language.Code}.xaml");
        }

        /// <summary>
        /// Replaces the merged dictionary from this folder with the one at the path.
        /// </summary>
        internal static void Swap(ResourceDictionary resources, string folder, string path)
        {
            var old = resources.MergedDictionaries.FirstOrDefault(x => x.Source?.OriginalString.Contains(folder) == true);
            resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri($"pack://application:,,,/Lantatro.App;component{path}") });
            if (old is not null)
            {
                resources.MergedDictionaries.Remove(old);
            }
        }
    }
}
