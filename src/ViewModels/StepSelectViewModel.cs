/*
 * A dialog's view model that collects a target dong from the project, one of three stages and an
 * inspection period, then closes its own window with a true result. The constructor loads the
 * stage names and the project's dong list. The stage command records the chosen stage id and looks
 * up its name. The confirm command checks every choice before closing, and leaves the choices in
 * this object's properties.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class StepSelectViewModel : ObservableObject
    {
        private readonly StageRepository _stageRepo;
        private readonly StepRepository _stepRepo;
        private readonly ProjectRepository _projectRepo;
        private readonly int _projectId;

        /// <summary>
        /// SelectedDongId and SelectedDongName are computed from this field, so changing it also
        /// raises change notifications for both.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(SelectedDongId))]
        [NotifyPropertyChangedFor(nameof(SelectedDongName))]
        private DongInfoModel? _selectedDong;

        // 기간 설정
        [ObservableProperty]
        private DateTime? _newPeriodStart;

        [ObservableProperty]
        private DateTime? _newPeriodEnd; 

        [ObservableProperty]
        private ObservableCollection<DongInfoModel> _dongList = new ObservableCollection<DongInfoModel>();

        [ObservableProperty]
        private string _beforeStageName = string.Empty;
        
        [ObservableProperty]
        private string _duringStageName = string.Empty;
        
        [ObservableProperty]
        private string _afterStageName = string.Empty;

        [ObservableProperty]
        private int? _selectedStageId;

        [ObservableProperty]
        private string? _selectedStageName;

        public int? SelectedDongId => SelectedDong?.DongId;
        public string? SelectedDongName => SelectedDong?.DongName;
        /// <summary>
        /// The stage ids stay 0 until LoadStages finds a stage with the matching id.
        /// </summary>
        public int BeforeStageId { get; private set; }
        public int DuringStageId { get; private set; }
        public int AfterStageId { get; private set; }

        public ICommand SelectStageCommand { get; }
        public ICommand ConfirmCommand { get; }

        public StepSelectViewModel(
            StageRepository stageRepo,
            StepRepository stepRepo,
            ProjectRepository projectRepo,
            int projectId)
        {
            _stageRepo = stageRepo;
            _stepRepo = stepRepo;
            _projectRepo = projectRepo;
            _projectId = projectId;

            // The generic command takes the stage id as an int from the command parameter.
            SelectStageCommand = new RelayCommand<int>(SelectStage);
            ConfirmCommand = new RelayCommand(OnConfirm);

            // 기본값 설정 (오늘 날짜)
            NewPeriodStart = DateTime.Today;
            // Both ends start on the same day, which passes the start-after-end check in
            // OnConfirm.
            NewPeriodEnd = DateTime.Today;

            // A load failure is shown in a message box instead of being thrown, so construction
            // still completes, with empty stage names or an empty dong list.
            LoadStages();
            LoadDongs();
        }

        private void LoadStages()
        {
            try
            {
                var stages = _stageRepo.GetStages();
                foreach (var stage in stages)
                {
                    // Only stages with id 1, 2 or 3 fill a slot. Other ids are ignored, and a
                    // repeated id overwrites the earlier one.
                    switch (stage.Id)
                    {
                        case 1: BeforeStageId = stage.Id; BeforeStageName = stage.StageName; break;
                        case 2: DuringStageId = stage.Id; DuringStageName = stage.StageName; break;
                        case 3: AfterStageId = stage.Id; AfterStageName = stage.StageName; break;
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"단계 목록을 불러오는 중 오류가 발생했습니다.\n{ex.Message}", "오류", icon: CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private void LoadDongs()
        {
            try
            {
                var dongs = _projectRepo.LoadDongs(_projectId);
                // A new collection is assigned rather than filling the existing one, so the
                // property setter raises a change notification.
                DongList = new ObservableCollection<DongInfoModel>(dongs);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"동 목록을 불러오는 중 오류가 발생했습니다.\n{ex.Message}", "오류", icon: CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private void SelectStage(int stageId)
        {
            SelectedStageId = stageId;

            // With stageId 2 and DuringStageId 2, the name becomes DuringStageName. An id that
            // matches no slot gives an empty name, while SelectedStageId still keeps that id.
            SelectedStageName = stageId == BeforeStageId ? BeforeStageName :
                                stageId == DuringStageId ? DuringStageName :
                                stageId == AfterStageId ? AfterStageName : string.Empty;
        }

        private void OnConfirm()
        {
            // The checks run in order: dong, stage, missing dates, then date order. The first one
            // that fails shows a message and returns, leaving the window open.
            if (SelectedDong is null)
            {
                CustomMessageBox.Show("대상 동을 선택해주세요.", "알림", icon: CustomMessageBox.MessageBoxType.Info);
                return;
            }

            if (SelectedStageId is null)
            {
                CustomMessageBox.Show("수행할 단계를 선택해주세요.", "알림", icon: CustomMessageBox.MessageBoxType.Info);
                return;
            }

            // 기간 검증
            if (NewPeriodStart == null || NewPeriodEnd == null)
            {
                CustomMessageBox.Show("점검 기간을 달력에서 선택해주세요.", "알림", icon: CustomMessageBox.MessageBoxType.Info);
                return;
            }

            // Both dates are non-null here. The same start and end day is allowed.
            if (NewPeriodStart > NewPeriodEnd)
            {
                CustomMessageBox.Show("시작일이 종료일보다 늦을 수 없습니다.", "날짜 오류", icon: CustomMessageBox.MessageBoxType.Warning);
                return;
            }

            CloseWindow(true);
        }

        private void CloseWindow(bool result)
        {
            // The window is found by reference equality of its DataContext with this instance. If
            // no window matches, nothing is closed.
            var window = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => ReferenceEquals(w.DataContext, this));
            if (window is not null)
            {
                // Setting DialogResult throws when the window was not shown as a dialog. The
                // exception is swallowed so that Close still runs.
                try { window.DialogResult = result; } catch { }
                window.Close();
            }
        }
    }
}
