/*
 * Stand-in for Prism's application base: on start-up it makes the container with the region
 * manager and event aggregator, lets the application register its types, and shows the shell.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;

namespace Prism
{
    public abstract class PrismApplication : Application
    {
        public IContainerProvider Container { get; private set; }

        protected abstract Window CreateShell();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            var container = new Container();
            Container = container;
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IRegionManager>(new RegionManager(container));
            ViewModelLocator.Container = container;
            RegisterTypes(container);

            MainWindow = CreateShell();
            MainWindow.Show();
        }
    }
}
