/*
 * Code-behind for the settings view; the constructor only builds the XAML-defined content.
 */
using Prism.Events;

namespace Lantatro.App.Views;

/// <summary>
///     SettingView.xaml 的交互逻辑
/// </summary>
public partial class SettingView
{
    public SettingView(IEventAggregator eventAggregator)
    {
        InitializeComponent();
    }
}
