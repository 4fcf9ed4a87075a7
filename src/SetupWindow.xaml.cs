/*
 * Setup window code-behind that creates its own SetupWindowViewModel as the binding source and
 * holds no other logic.
 */
using Chicklist.ViewModels;
using System.Windows;

namespace Chicklist
{
    public partial class SetupWindow : Window
    {
        public SetupWindow()
        {
            InitializeComponent();
            // View에서 ViewModel을 생성하여 연결
            this.DataContext = new SetupWindowViewModel();
        }
    }
}
