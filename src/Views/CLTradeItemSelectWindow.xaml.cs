/*
 * Code-behind for the trade item picking dialog: OK asks the view model, if it is the window's
 * data context, to confirm the current selection, then closes with a true result; Cancel closes
 * with false.
 */
using System.Windows;
using Chicklist.ViewModels;

namespace Chicklist
{
    public partial class CLTradeItemSelectWindow : Window
    {
        public CLTradeItemSelectWindow()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // 선택된 항목을 SelectedResults 에 담아 호출한 창으로 돌려줌
            if (DataContext is CLTradeItemSelectViewModel vm) vm.ConfirmSelection();
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
