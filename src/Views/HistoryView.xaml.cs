using Lantatro.App.Models;
using Lantatro.App.ViewModels;
using System.Windows.Controls;

namespace Lantatro.App.Views;

/// <summary>
///     HistoryView.xaml 的交互逻辑
/// </summary>
public partial class HistoryView
{
    public HistoryView()
    {
        InitializeComponent();
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        (DataContext as MainViewModel)?.SelectHistoryCommand.Execute(((DataGrid)sender).SelectedItem as History);
    }
}
