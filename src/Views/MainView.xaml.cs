/*
 * Hosts the main shell: it shares the region manager with its XAML regions, opens the announcement
 * view on initialization, and routes control events to navigation or status popups.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lantatro.App.Enums;
using Prism.Regions;

namespace Lantatro.App.Views;

/// <summary>
///     MainView.xaml 的交互逻辑
/// </summary>
public partial class MainView : UserControl
{
    private readonly IRegionManager _regionManager;

    public MainView(IRegionManager regionManager)
    {
        _regionManager = regionManager;
        RegionManager.SetRegionManager(this, _regionManager);
        InitializeComponent();
        // Runs on every Loaded event; if the DataContext is not a MainViewModel, nothing executes.
        Loaded += (_, _) => (DataContext as ViewModels.MainViewModel)?.ViewLoadedCommand.Execute();
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        _regionManager.RequestNavigate(Regions.MainRegion, nameof(AnnouncementView));
    }

    private void Navigate(object sender, RoutedEventArgs e)
    {
        // The sending control's Tag holds the target view name; senders without a string Tag are
        // ignored.
        if (sender is FrameworkElement ctl && ctl.Tag is string uri) _regionManager.RequestNavigate(Regions.MainRegion, uri);
    }

    private void DisplayStatus(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement ctl && ctl.Tag is string valueTag)
        {
            // For example, a Tag of "Balance" opens BalancePopup, while an unknown tag maps to
            // null and opens nothing.
            Popup? popup = valueTag switch
            {
                "Balance" => BalancePopup,
                "ProxyInfo" => ProxyInfoPopup,
                "TimeZone" => TimeZonePopup,
                "Connection" => ConnectionPopup,
                _ => null
            };
            if (popup != null) popup.IsOpen = true;
        }
    }
}
