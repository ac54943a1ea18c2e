using System.Windows.Controls;

namespace Lantatro.App.Views.Dialogs;

/// <summary>
/// AnnouncementDetailView.xaml 的交互逻辑
/// </summary>
public partial class AnnouncementDetailView : Border
{
    public AnnouncementDetailView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The view model has no close command; its CloseAction ends the dialog.
    /// </summary>
    private void Close(object sender, System.Windows.RoutedEventArgs e)
    {
        ((ViewModels.Dialogs.AnnouncementDetailViewModel)DataContext).CloseAction?.Invoke();
    }
}
