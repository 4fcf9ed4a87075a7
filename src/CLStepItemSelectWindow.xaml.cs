/*
 * Selection dialog that closes with a true result when its OK button is clicked.
 */
using System.Windows;

namespace Chicklist
{
    public partial class CLStepItemSelectWindow : Window
    {
        public CLStepItemSelectWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult also closes a window that was opened with ShowDialog.
        /// </summary>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true; // "추가" 버튼 -> true 반환
        }
    }
}
