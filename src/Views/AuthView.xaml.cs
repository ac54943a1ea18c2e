/*
 * Hosts the authentication screen as a Prism region host and, once initialized, shows the login
 * view in its auth region.
 */
using System;
using System.Windows.Controls;
using Lantatro.App.Enums;
using Prism.Regions;

namespace Lantatro.App.Views;

/// <summary>
///     AuthView.xaml 的交互逻辑
/// </summary>
public partial class AuthView : UserControl
{
    private readonly IRegionManager _regionManager;

    public AuthView(IRegionManager regionManager)
    {
        _regionManager = regionManager;
        // Attaching the region manager before InitializeComponent lets regions declared in the
        // XAML resolve it while the markup loads.
        RegionManager.SetRegionManager(this, _regionManager);
        InitializeComponent();
    }

    protected override void OnInitialized(EventArgs e)
    {
        base.OnInitialized(e);
        _regionManager.RequestNavigate(Regions.AuthRegion, nameof(LoginView));
    }
}
