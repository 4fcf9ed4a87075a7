/*
 * Window code-behind that only loads its XAML layout.
 */
using System.Windows;

namespace Chicklist
{
    public partial class CLStepApplyAllWindow : Window
    {
        public CLStepApplyAllWindow()
        {
            InitializeComponent();
        }
    }
}
