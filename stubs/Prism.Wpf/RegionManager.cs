/*
 * Stand-in for Prism's regions: a ContentControl named by the attached RegionName is a region,
 * and RequestNavigate puts the view registered under the given name into it, built once per
 * region by the container. A request made before its region appears waits for it.
 */
using Prism.Ioc;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RequestNavigate(string regionName, string source);
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, ContentControl> _regions = new Dictionary<string, ContentControl>();
        private static readonly Dictionary<string, string> _pending = new Dictionary<string, string>();
        private static RegionManager _current;

        private readonly IContainerProvider _container;
        private readonly Dictionary<(string, string), object> _views = new Dictionary<(string, string), object>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager));

        public RegionManager(IContainerProvider container)
        {
            _container = container;
            _current = this;
        }

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject element) => (IRegionManager)element.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject element, IRegionManager value) => element.SetValue(RegionManagerProperty, value);

        public IRegionManager RequestNavigate(string regionName, string source)
        {
            if (_regions.TryGetValue(regionName, out var region))
            {
                if (!_views.TryGetValue((regionName, source), out var view))
                {
                    view = _container.ResolveView(source);
                    _views[(regionName, source)] = view;
                }
                region.Content = view;
            }
            else
            {
                _pending[regionName] = source;
            }
            return this;
        }

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is ContentControl region && e.NewValue is string name)
            {
                _regions[name] = region;
                if (_pending.Remove(name, out var source))
                {
                    _current.RequestNavigate(name, source);
                }
            }
        }
    }
}
