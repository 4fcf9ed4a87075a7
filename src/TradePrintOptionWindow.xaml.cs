/*
 * Code-behind for a print-option dialog: its two buttons set DialogResult to true or false and
 * close it, so a ShowDialog caller learns whether to print.
 */
using System.Windows;
using System.Windows.Controls;

namespace Chicklist
{
    public partial class TradePrintOptionWindow : Window
    {
        public TradePrintOptionWindow()
        {
            InitializeComponent();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;   // ← 출력 진행
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;  // ← 출력 취소
            Close();
        }
    }
}
