/*
 * The start: sets the log, loads the user's language and theme into the application's resources,
 * registers the services and the views for navigation, and shows ShellView.
 */
using Lantatro.App.Managers;
using Lantatro.App.Services;
using Lantatro.App.Views;
using Prism;
using Prism.Ioc;
using Serilog;
using System.IO;
using System.Windows;

namespace Lantatro.App
{
    public partial class App : PrismApplication
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Log.Logger = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(ApplicationManager.GetDataFolder(), "logs", "app-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
            LocalizationManager.LoadLocalizationResource(Resources, LocalizationManager.GetUserLanguage());
            ThemeManager.Change(Resources, ThemeManager.GetUserTheme());
            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            Log.CloseAndFlush();
            base.OnExit(e);
        }

        protected override Window CreateShell()
        {
            return Container.Resolve<ShellView>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(Resources);
            containerRegistry.RegisterInstance(new HttpApiManager(HttpApiManager.GetServiceAddress()));
            containerRegistry.RegisterSingleton<IdentityManager>();
            containerRegistry.RegisterSingleton<I18nService>();
            containerRegistry.RegisterSingleton<DialogManager>();
            containerRegistry.RegisterSingleton<SystemProxyManager>();

            containerRegistry.RegisterForNavigation<AuthView>();
            containerRegistry.RegisterForNavigation<LoginView>();
            containerRegistry.RegisterForNavigation<RegisterView>();
            containerRegistry.RegisterForNavigation<MainView>();
            containerRegistry.RegisterForNavigation<AnnouncementView>();
            containerRegistry.RegisterForNavigation<ProxyView>();
            containerRegistry.RegisterForNavigation<HistoryView>();
            containerRegistry.RegisterForNavigation<SettingView>();
        }
    }
}
