using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Chicklist.ViewModels;
using Chicklist.Models;

namespace Chicklist
{
    public partial class ProjectMGR : Window
    {
        public ProjectMGR()
        {
            InitializeComponent();
            // Subscription waits for Loaded so that a DataContext assigned after construction is
            // seen.
            this.Loaded += ProjectMGR_Loaded;
        }

        /// <summary>
        /// If DataContext is not a ProjectOverviewViewModel, no request from the view model reaches
        /// this window.
        /// </summary>
        private void ProjectMGR_Loaded(object sender, RoutedEventArgs e)
        {
            // ViewModel의 창 닫기 신호(Action)를 구독합니다.
            if (DataContext is ProjectOverviewViewModel vm)
            {
                vm.RequestClose += OnRequestClose;
                vm.RequestOpenSupervisors += OnRequestOpenSupervisors;
                vm.RequestOpenContractors += OnRequestOpenContractors;
                vm.RequestRefreshDongs += OnRequestRefreshDongs;
            }
        }

        // ViewModel이 "창 닫아!" 라고 명령하면 실행됨
        private void OnRequestClose()
        {
            this.Close();
        }

        // 항목선정 버튼 클릭 시 모달로 열기
        private void OnRequestOpenSupervisors(int projectId)
        {
            // 열려고 하는 SupervisorsWindow에게 projectId를 전달
            var window = new SupervisorsWindow(projectId);

            // 부모 창(ProjectMGR)을 지정하여 트리 간섭 방지
            window.Owner = this;

            // 모달 실행
            window.ShowDialog();
        }

        // 시공사 등록 버튼 클릭 시 모달로 열기
        private void OnRequestOpenContractors(int projectId)
        {
            // 열려고 하는 BuilderManager에게 projectId를 전달
            var window = new BuilderManager(projectId);

            // 부모 창(ProjectMGR)을 지정하여 트리 간섭 방지
            window.Owner = this;

            // 모달 실행
            window.ShowDialog();
        }


        // ViewModel이 "동 정보 바뀌었으니 갱신해!" 라고 명령하면 실행됨
        // (UI는 ViewModel을 직접 건드리지 않음 -> DB 다시 뒤적거리지 않음 -> 가벼움)
        private void OnRequestRefreshDongs()
        {
            // Resources에서 ViewSource를 찾아서 새로고침(Refresh)
            var cvs = this.Resources["ActiveDongs"] as CollectionViewSource;
            (cvs?.View as System.ComponentModel.IEditableCollectionView)?.CommitEdit(); // 편집 중인 행이 있으면 Refresh 가 예외를 던지므로 먼저 확정
            // Refresh re-runs DongsFilter_Filter, so dongs whose IsDeleted changed appear or
            // vanish without reloading data.
            cvs?.View.Refresh();
        }

        // 메모리 누수 방지 (창이 닫히면 구독 해제)
        protected override void OnClosed(EventArgs e)
        {
            // Handlers are detached from the DataContext present at close; they must match the
            // instance subscribed in Loaded.
            if (DataContext is ProjectOverviewViewModel vm)
            {
                vm.RequestClose -= OnRequestClose;
                vm.RequestOpenSupervisors -= OnRequestOpenSupervisors;
                vm.RequestOpenContractors -= OnRequestOpenContractors;
                vm.RequestRefreshDongs -= OnRequestRefreshDongs;
            }
            base.OnClosed(e);
        }

        // ActiveDongs(Grid용)에 대한 필터
        private void DongsFilter_Filter(object sender, FilterEventArgs e)
        {
            // Any item that is not a DongInfoModel is hidden rather than shown unfiltered.
            if (e.Item is DongInfoModel dong)
            {
                // IsDeleted가 0(활성)인 것만 보여줌.
                e.Accepted = dong.IsDeleted == 0;
            }
            else
            {
                e.Accepted = false;
            }
        }
    }
}
