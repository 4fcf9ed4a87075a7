/*
 * Passes a calendar's date selection to StepSelectViewModel as a period: the earliest selected day
 * becomes the start and the latest becomes the end, so a range dragged in either direction comes
 * out in order.
 */
using Chicklist.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Chicklist
{
    public partial class StepSelectWindow : Window
    {
        public StepSelectWindow() { InitializeComponent(); }

        private void Calendar_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as StepSelectViewModel;
            // An empty selection or a missing view model leaves the current period unchanged.
            if (vm != null && sender is Calendar calendar && calendar.SelectedDates.Count > 0)
            {
                vm.NewPeriodStart = calendar.SelectedDates.Min();
                vm.NewPeriodEnd = calendar.SelectedDates.Max();
                System.Windows.Input.Keyboard.ClearFocus();
            }
        }
    }
}
