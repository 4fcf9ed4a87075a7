using System.Windows;
using Chicklist.ViewModels;

namespace Chicklist
{
    /// <summary>
    /// CLStepInput.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class CLStepInput : Window
    {
        /// <summary>
        /// The caller supplies the view model and keeps its own reference to it.
        /// </summary>
        public CLStepInput(CLStepInputViewModel vm)
        {
            InitializeComponent();
            this.DataContext = vm;
        }
    }
}
