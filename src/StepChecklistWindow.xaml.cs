/*
 * Hosts a checklist view model: the window binds to it and gives it a CloseAction so the view
 * model can close the window without holding a reference to it.
 */
using System.Windows;
using System.Windows.Controls;
using Chicklist.ViewModels;
using Chicklist.Data;

namespace Chicklist
{
    /// <summary>
    /// StepChecklistWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class StepChecklistWindow : Window
    {
        public StepChecklistWindow(CLStepViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;

            // A null view model is allowed and simply gets no close hook.
            if (vm != null)
            {
                vm.CloseAction = () => this.Close();
            }
        }
    }
}
