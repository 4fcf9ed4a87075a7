/*
 * Yes/no print confirmation dialog: Print closes it with a true DialogResult and Cancel with
 * false, which ShowDialog returns to the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace Chicklist
{
    public partial class StepPrintOptionWindow : Window
    {
        public StepPrintOptionWindow()
        {
            InitializeComponent();
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true; // "인쇄하기" 버튼 -> true 반환
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false; // "취소" 버튼 -> false 반환
        }
    }
}
