/*
 * Item manager window whose code-behind only loads its XAML layout.
 */
using System.Windows;

namespace Chicklist
{
    public partial class ItemManagerWindow : Window
    {
        // DataContext(ItemManagerViewModel)는 호출하는 쪽(MainWindowViewModel)에서 지정
        public ItemManagerWindow()
        {
            InitializeComponent();
        }
    }
}
