/*
 * View model for editing one project and its list of buildings (dongs): it loads a project and the
 * supervision-type lookup through a ProjectRepository, tracks the active building count, and saves
 * or soft-deletes the project and its buildings. Buildings and projects are never removed from
 * storage here; they get IsDeleted set to 1 and are written back. A ProjectId of 0 marks a project
 * that has not been saved yet, and several commands refuse to run until saving assigns a real id.
 * Closing the window and opening the supervisor or contractor screens are left to the view through
 * events.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class ProjectOverviewViewModel : ObservableObject
    {
        private readonly ProjectRepository _repo;

        [ObservableProperty]
        private ProjectModel _currentProject;

        [ObservableProperty]
        private DongInfoModel _selectedDong;

        public event Action RequestClose;
        public event Action<int> RequestOpenSupervisors;
        public event Action<int> RequestOpenContractors;
        public event Action RequestRefreshDongs;

        // 감리구분 Lookup (DB에서 로드)
        [ObservableProperty]
        private ObservableCollection<LookupItemModel> _supervisionTypeLookupList = new();

        /// <summary>
        /// Starts with an empty, unsaved project so commands and bindings have a non-null project
        /// before LoadProject is called.
        /// </summary>
        public ProjectOverviewViewModel()
        {
            _repo = new ProjectRepository();
            CurrentProject = new ProjectModel { ProjectId = 0, Dongs = new ObservableCollection<DongInfoModel>() };
            AttachDongCollection(CurrentProject);
            LoadLookups();
        }

        /// <summary>
        /// Called by the toolkit whenever CurrentProject is replaced; it moves the
        /// CollectionChanged subscription from the old Dongs collection to the new one so only the
        /// current project's list drives the count.
        /// </summary>
        partial void OnCurrentProjectChanged(ProjectModel oldValue, ProjectModel newValue)
        {
            DetachDongCollection(oldValue);
            AttachDongCollection(newValue);
            UpdateDongCount();
        }

        private void AttachDongCollection(ProjectModel project)
        {
            if (project?.Dongs != null)
                project.Dongs.CollectionChanged += Dongs_CollectionChanged;
        }

        private void DetachDongCollection(ProjectModel project)
        {
            if (project?.Dongs != null)
                project.Dongs.CollectionChanged -= Dongs_CollectionChanged;
        }

        private void Dongs_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateDongCount();
        }

        /// <summary>
        /// Counts only buildings not flagged deleted; with three buildings, one of them flagged,
        /// DongCount becomes 2.
        /// </summary>
        private void UpdateDongCount()
        {
            if (CurrentProject == null) return;
            CurrentProject.DongCount = CurrentProject.Dongs.Count(d => d.IsDeleted == 0);
        }

        /// <summary>
        /// If the repository returns null, the current project stays as it was.
        /// </summary>
        public void LoadProject(int projectId)
        {
            var project = _repo.LoadProject(projectId);
            if (project == null) return;
            CurrentProject = project;
        }

        /// <summary>
        /// On failure the lookup list keeps its initial empty collection and only a warning is
        /// shown.
        /// </summary>
        private void LoadLookups()
        {
            try
            {
                var list = _repo.LoadSupervisionTypeLookups();
                SupervisionTypeLookupList = new ObservableCollection<LookupItemModel>(list);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("감리구분 로드 오류: " + ex.Message, "로드 실패", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void AddDong()
        {
            // The default name comes from the active count, so with two active buildings the new
            // one is named "동 3".
            int seq = CurrentProject.Dongs.Count(d => d.IsDeleted == 0);
            var newDong = new DongInfoModel
            {
                DongName = $"동 {seq + 1}",
                ProjectId = CurrentProject.ProjectId,
                BasementFloors = 0,
                GroundFloors = 0,
                IsDeleted = 0
            };
            // Adding to Dongs raises CollectionChanged, which updates DongCount through the
            // handler.
            CurrentProject.Dongs.Add(newDong);
            SelectedDong = newDong;
        }

        [RelayCommand]
        private void RemoveDong()
        {
            if (SelectedDong == null)
            {
                CustomMessageBox.Show("삭제할 동을 선택하세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            // The building is deleted only when the confirm dialog returns true.
            if (CustomMessageBox.Show($"'{SelectedDong.DongName}' 동을 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm))
            {
                SelectedDong.IsDeleted = 1;
                // For a saved project the list is written at once; for an unsaved one the flag is
                // kept in memory until SaveAll.
                if (CurrentProject.ProjectId > 0) _repo.SaveDongList(CurrentProject.ProjectId, CurrentProject.Dongs);
                
                // 삭제 후 선택 해제
                SelectedDong = null;
                // Setting IsDeleted does not raise CollectionChanged, so the count has to be
                // updated here by hand.
                UpdateDongCount();
                // Lets the view refresh its building list now that one is flagged deleted.
                RequestRefreshDongs?.Invoke();
            }
        }


        [RelayCommand]
        private void SaveAll()
        {
            // 사업명 필수 검증
            if (string.IsNullOrWhiteSpace(CurrentProject.ProjectName))
            {
                CustomMessageBox.Show("사업명은 필수 입력 항목입니다.", "입력 확인", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            try
            {
                // The returned id is adopted only by a new project; an existing project keeps its
                // own id.
                int savedId = _repo.SaveProject(CurrentProject);
                if (CurrentProject.ProjectId == 0) CurrentProject.ProjectId = savedId;

                // Buildings added before the first save carry ProjectId 0 and receive the new id
                // before the list is saved.
                foreach (var d in CurrentProject.Dongs)
                    if (d.ProjectId == 0) d.ProjectId = savedId;

                _repo.SaveDongList(savedId, CurrentProject.Dongs);
                CustomMessageBox.Show("프로젝트 정보가 저장되었습니다.", "저장 완료", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("저장 중 오류가 발생했습니다: " + ex.Message, "저장 오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void DeleteProject()
        {
            if (CurrentProject.ProjectId == 0)
            {
                CustomMessageBox.Show("저장되지 않은 프로젝트는 삭제할 수 없습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            if (!CustomMessageBox.Show($"프로젝트 '{CurrentProject.ProjectName}'을 삭제하시겠습니까?", "프로젝트 삭제", CustomMessageBox.MessageBoxType.Confirm))
                return;

            try
            {
                // A soft delete: the project is written back with the flag set rather than
                // removed.
                CurrentProject.IsDeleted = 1;
                _repo.SaveProject(CurrentProject);
                CustomMessageBox.Show("프로젝트가 삭제되었습니다.", "삭제 완료", CustomMessageBox.MessageBoxType.Info);
                RequestClose?.Invoke();
            }
            catch (Exception ex)
            {
                // Restores the flag so the in-memory project matches what failed to save.
                CurrentProject.IsDeleted = 0;
                CustomMessageBox.Show("삭제 실패: " + ex.Message, "에러", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void CloseWindow() => RequestClose?.Invoke();

        [RelayCommand]
        private void ManageSupervisors()
        {
            // The supervisor screen needs a stored project id, so an unsaved project is turned
            // away.
            if (CurrentProject.ProjectId <= 0)
            {
                CustomMessageBox.Show("프로젝트를 먼저 저장하세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            RequestOpenSupervisors?.Invoke(CurrentProject.ProjectId);
        }

        [RelayCommand]
        private void ManageContractor()
        {
            // Same rule as for supervisors: the project must be saved first.
            if (CurrentProject.ProjectId <= 0)
            {
                CustomMessageBox.Show("프로젝트를 먼저 저장하세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            RequestOpenContractors?.Invoke(CurrentProject.ProjectId);
        }
    }
}
