/*
 * A plain information window whose only handler closes it when the close button is clicked.
 */
using System.Windows;

namespace Chicklist
{
    public partial class InfoWindow : Window
    {
        public InfoWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
