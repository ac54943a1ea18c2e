using HandyControl.Data;
using Lantatro.App.ViewModels;

namespace Lantatro.App.Views;

/// <summary>
///     AnnouncementView.xaml 的交互逻辑
/// </summary>
public partial class AnnouncementView
{
    public AnnouncementView()
    {
        InitializeComponent();
    }

    private void OnPageUpdated(object sender, FunctionEventArgs<int> e)
    {
        (DataContext as MainViewModel)?.AnnouncementPageChangedCommand.Execute(e);
    }
}
