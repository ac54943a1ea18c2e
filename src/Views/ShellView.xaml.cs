/*
 * Hosts the main window. It rounds the window corners through the desktop window manager, sends
 * the shell region to the auth view after the first render, and opens the language, profile and
 * theme popups from tagged buttons. A LoggedEvent subscription sets _isLogged, which changes how
 * the window closes: before login it closes, and after login it is minimized instead. Language and
 * theme choices are saved and applied to the resource dictionary, and a language change is
 * published as LanguageChangedEvent.
 */
using Lantatro.App.Enums;
using Lantatro.App.Events;
using Lantatro.App.Managers;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using MahApps.Metro.IconPacks;
using Prism.Events;
using Prism.Regions;

namespace Lantatro.App.Views;

/// <summary>
/// ShellView.xaml 的交互逻辑
/// </summary>
public partial class ShellView : HandyControl.Controls.Window
{
    /// <summary>
    /// PreserveSig false turns a failed HRESULT into an exception, which the constructor catches
    /// and ignores.
    /// </summary>
    [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
    internal static extern void DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE attribute, ref DWM_WINDOW_CORNER_PREFERENCE pvAttribute, uint cbAttribute);

    private readonly IRegionManager _regionManager;
    private readonly ResourceDictionary _resources;
    private readonly LanguageChangedEvent _languageChangedEvent;
    private readonly LoggedEvent _loggedEvent;
    private bool _isLogged;

    public ShellView(IRegionManager regionManager, ResourceDictionary resources, IEventAggregator eventAggregator)
    {
        _regionManager = regionManager;
        _resources = resources;
        _languageChangedEvent = eventAggregator.GetEvent<LanguageChangedEvent>();
        _loggedEvent = eventAggregator.GetEvent<LoggedEvent>();

        InitializeComponent();
        Subscribe();

        try
        {
            // EnsureHandle creates the native handle before the window is shown, so the corner
            // preference can be set from the constructor.
            var handle = new WindowInteropHelper(Window.GetWindow(this)).EnsureHandle();
            var attribute = DWMWINDOWATTRIBUTE.DWMWA_WINDOW_CORNER_PREFERENCE;
            var preference = DWM_WINDOW_CORNER_PREFERENCE.DWMWCP_ROUNDSMALL;
            DwmSetWindowAttribute(handle, attribute, ref preference, sizeof(uint));
        }
        catch (Exception) { }
    }

    protected override void OnContentRendered(EventArgs e)
    {
        base.OnContentRendered(e);

        // Runs after the window's content first renders, and requests the auth view then.
        _regionManager.RequestNavigate(Regions.ShellRegion, nameof(Views.AuthView));
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        base.OnClosing(e);

        // After login, closing is cancelled and the window is minimized, so the app keeps running.
        // Before login the close goes ahead.
        if (_isLogged)
        {
            e.Cancel = true;
            WindowState = WindowState.Minimized;
        }
    }

    private void Subscribe()
    {
        _loggedEvent.Subscribe(OnLogged);
    }

    private void DragMove(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // A double-click toggles between maximized and normal instead of dragging. The
        // parameterless DragMove call below resolves to Window.DragMove, not to this handler.
        if (e.ClickCount == 2)
        {
            WindowState = WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal;
            return;
        }

        DragMove();
    }

    private void ChangeWindowState(object sender, RoutedEventArgs e)
    {
        // The sender's Tag holds a PackIconMaterialKind name. Senders without a parseable tag are
        // ignored.
        if (sender is FrameworkElement element &&
            element.Tag is string tag &&
            Enum.TryParse<PackIconMaterialKind>(tag, out var kind))
        {
            // Before login the close button really closes the window. After login it falls through
            // to the switch and only minimizes.
            if (!_isLogged && kind == PackIconMaterialKind.WindowClose)
            {
                Close();
                return;
            }

            WindowState = kind switch
            {
                PackIconMaterialKind.WindowMinimize => WindowState.Minimized,
                PackIconMaterialKind.WindowMaximize => WindowState == WindowState.Normal ? WindowState.Maximized : WindowState.Normal,
                PackIconMaterialKind.WindowClose => WindowState.Minimized,
                _ => WindowState
            };
        }
    }

    private void OpenPopup(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement element &&
            element.Tag is string tag)
        {
            // Tags name the button's icon, and an unrecognised tag opens nothing.
            var popup = tag switch
            {
                "Translate" => LanguagePopup,
                "UserProfile" => UserProfilePopup,
                "Brightness4" => ThemePopup,
                _ => null,
            };
            if (popup != null)
            {
                popup.IsOpen = true;
            }
        }
    }

    private void OnLogged()
    {
        _isLogged = true;
    }

    private void ClickUserProfileItem(object sender, RoutedEventArgs e)
    {
        // The popup is closed before the tag is read.
        UserProfilePopup.IsOpen = false;
        if (sender is FrameworkElement element &&
            element.Tag is string tag)
        {
            switch (tag)
            {
                case "BuyProxy":
                    break;
                case "ChangePassword":
                    break;
                case "Logout":
                    break;
                default:
                    break;
            }
        }
    }

    private void ChangeLanguage(object sender, RoutedEventArgs e)
    {
        LanguagePopup.IsOpen = false;
        if (sender is FrameworkElement element &&
            element.Tag is Models.Language language)
        {
            // Choosing the current language does nothing. A different language is saved, loaded
            // into the resource dictionary and published so subscribers can refresh their text.
            if (LocalizationManager.GetUserLanguage().Code != language.Code)
            {
                LocalizationManager.SaveUserLanguage(language);
                LocalizationManager.LoadLocalizationResource(_resources, language);
                _languageChangedEvent.Publish(language);
            }
        }
    }

    private void ChangeTheme(object sender, RoutedEventArgs e)
    {
        ThemePopup.IsOpen = false;
        if (sender is FrameworkElement element &&
            element.Tag is string tag)
        {
            // The theme is saved and applied on every pick, even if it is already active.
            ThemeManager.SaveUserTheme(tag);
            ThemeManager.Change(_resources, tag);
        }
    }
}
