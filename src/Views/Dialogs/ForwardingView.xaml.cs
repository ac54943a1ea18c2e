/*
 * Passes each DataGrid selection change to the view model's SelectCommand, with the selected item
 * cast to PortForwarding, or null otherwise.
 */
using System.Windows.Controls;

namespace Lantatro.App.Views.Dialogs;

/// <summary>
/// ForwardingView.xaml 的交互逻辑
/// </summary>
public partial class ForwardingView : Border
{
    public ForwardingView()
    {
        InitializeComponent();
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        ((ViewModels.Dialogs.ForwardingViewModel)DataContext).SelectCommand.Execute(ForwardDataGrid.SelectedItem as Models.PortForwarding);
    }
}
