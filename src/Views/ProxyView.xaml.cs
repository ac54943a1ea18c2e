using Lantatro.App.Models;
using Lantatro.App.ViewModels;
using System.Windows.Controls;

namespace Lantatro.App.Views;

/// <summary>
///     ProxyView.xaml 的交互逻辑
/// </summary>
public partial class ProxyView
{
    public ProxyView()
    {
        InitializeComponent();
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        (DataContext as MainViewModel)?.SelectProxyCommand.Execute(((DataGrid)sender).SelectedItem as Proxy);
    }
}
