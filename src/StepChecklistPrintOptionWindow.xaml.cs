/*
 * Dialog asking whether to print document and page numbers: OK copies both checkbox states into a
 * new StepPrintOptions and closes with true, and Cancel closes with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace Chicklist
{
    // 데이터 전달용 클래스
    public class StepPrintOptions
    {
        public bool ShowDocNum { get; set; }
        public bool ShowPageNum { get; set; }
    }

    public partial class StepChecklistPrintOptionWindow : Window
    {
        /// <summary>
        /// Stays null unless OK was clicked, so read it only after a true dialog result.
        /// </summary>
        public StepPrintOptions ResultOptions { get; private set; }

        public StepChecklistPrintOptionWindow()
        {
            InitializeComponent();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Comparing IsChecked with true turns an unchecked or indeterminate box into false.
            ResultOptions = new StepPrintOptions
            {
                ShowDocNum = ChkDocNum.IsChecked == true,
                ShowPageNum = ChkPageNum.IsChecked == true
            };
            this.DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
