/*
 * Trade entry window that passes a project, and optionally an existing trade item, to
 * TradeEntryViewModel. It also pushes a tree checkbox's state down to all of that item's
 * descendants.
 */
using System.Windows;
using System.Windows.Controls;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist
{
    public partial class TradeEntryWindow : Window
    {
        public TradeEntryWindow(ProjectModel project)
        {
            InitializeComponent();
            DataContext = new TradeEntryViewModel(project);   // ← TradeEntryViewModel
        }
        public TradeEntryWindow(ProjectModel project, TradeItemModel item)
        {
            InitializeComponent();
            DataContext = new TradeEntryViewModel(project, item);
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            var cb = sender as CheckBox;
            // Only checkboxes bound to a TradeTreeItem cascade, and the parent's current
            // IsSelected value is what gets pushed to its children.
            if (cb?.DataContext is TradeTreeItem item)
            {
                // 하위 항목까지 전체 체크 또는 해제
                SetIsSelectedRecursive(item, item.IsSelected);
            }
        }

        private void SetIsSelectedRecursive(TradeTreeItem item, bool isSelected)
        {
            // The depth-first recursion stops at items with no SubItems collection, and an empty
            // collection also ends it.
            if (item.SubItems == null) return;

            foreach (var sub in item.SubItems)
            {
                sub.IsSelected = isSelected;
                SetIsSelectedRecursive(sub, isSelected);
            }
        }
    }
}
