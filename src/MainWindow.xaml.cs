/*
 * Main window code-behind whose only logic lets a second click on the already selected project row
 * clear the selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Chicklist;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private void ProjectList_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is not DataGrid grid || grid.SelectedItem is null) return;

        var row = this.FindVisualParent<DataGridRow>(e.OriginalSource as DependencyObject);
        // Clears only when the clicked row is the grid's current selection; marking the preview
        // event handled keeps the grid from selecting that row again on the same click.
        if (row != null && row.IsSelected && row.DataContext == grid.SelectedItem)
        {
            grid.SelectedItem = null;
            e.Handled = true; // 다른 핸들러로 재전파/처리되지 않도록 차단
        }
    }
}
