using Chicklist.ViewModels;
using System.Windows;

namespace Chicklist
{
    public partial class SupervisorsWindow : Window
    {
        // 파라미터 없는 생성자 제거, projectId를 반드시 받도록 원천 통제
        public SupervisorsWindow(int projectId)
        {
            // Each window gets a fresh view model scoped to the single project id.
            InitializeComponent();

            // ViewModel에 안전하게 projectId를 주입합니다.
            this.DataContext = new SupervisorsViewModel(projectId);
        }
    }
}
