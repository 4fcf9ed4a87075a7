/*
 * Print-option dialog for a trade checklist whose controls bind to a TradePrintOptions object.
 * After ShowDialog returns true, the caller reads the choices from ResultOptions.
 */
using Chicklist.ViewModels;
using System.Windows;

namespace Chicklist
{
   public partial class TradeChecklistPrintOptionWindow : Window
        {
            public class TradePrintOptions
            {

                /// <summary>
                /// Document and page numbers are on by default, while the attachment, log and
                /// checklist choices start off.
                /// </summary>
                public bool ShowDocNum { get; set; } = true;
                public bool ShowPageNum { get; set; } = true;
                public bool ShowAttachSum { get; set; }
                public bool ShowAttachList { get; set; }
                public bool IsLogChecked { get; set; }
                public bool IsChecklistChecked { get; set; }
            }
            public TradeChecklistPrintOptionWindow()
            {
                InitializeComponent();

                // ResultOptions is initialized before the constructor body runs, so the
                // DataContext receives the same instance the caller later reads.
                DataContext = ResultOptions;
            }

            // 출력 옵션 모델
            public TradePrintOptions ResultOptions { get; } = new TradePrintOptions();

            private void BtnOk_Click(object sender, RoutedEventArgs e)
            {
                DialogResult = true;
                Close();
            }

            private void BtnCancel_Click(object sender, RoutedEventArgs e)
            {
                DialogResult = false;
                Close();
            }

        }
}
