/*
 * Builds the builder window for one project and binds it to a view model made from that project
 * Id.
 */
using Chicklist.ViewModels;
using System.Windows;

namespace Chicklist
{
    public partial class BuilderManager : Window
    {
        // 프로젝트 Id를 받아 시공자 ViewModel을 연결합니다.
        public BuilderManager(int projectId)
        {
            InitializeComponent();

            this.DataContext = new BuilderManagerViewModel(projectId);
        }
    }
}
