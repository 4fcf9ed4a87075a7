/*
 * Code-behind that only loads the XAML layout of this window.
 */
using System.Windows;

namespace Chicklist
{
    public partial class CLTradeApplyAllWindow : Window
    {
        // DataContext 는 호출한 CLTradeInputViewModel
        public CLTradeApplyAllWindow()
        {
            InitializeComponent();
        }
    }
}
