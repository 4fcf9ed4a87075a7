/*
 * Backs the editing screen for one project's overall supervisor and its per-discipline
 * supervisors. The constructor loads the supervisor and every discipline row. Each row goes into
 * the full collection, but only non-deleted rows go into the displayed one, and both collections
 * share the same instances. Deleting a row flags a stored row and drops an unsaved one, and Save
 * sends the supervisor plus the surviving full list to the data layer. Date edits on the current
 * supervisor refresh the computed day count, and replacing the supervisor re-evaluates whether
 * Delete may run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Chicklist.ViewModels
{
    public partial class SupervisorsViewModel : ObservableObject
    {
        /// <summary>
        /// Zero means there is no project: LoadData then skips the database and shows a blank
        /// supervisor.
        /// </summary>
        private readonly int _currentProjectId;
        private readonly Data.SupervisorDataAccess _supervisorDataAccess;
        private readonly Data.DisciplineSupervisorDataAccess _disciplineDataAccess;
        private readonly Data.SetupRepository _setupRepo;

        // 총괄 감리자 모델
        [ObservableProperty]
        private SupervisorsModel _currentSupervisor = new SupervisorsModel();

        // 전체 공종 리스트
        public ObservableCollection<DisciplineSupervisorModel> AllDisciplineSupervisors { get; } = new ObservableCollection<DisciplineSupervisorModel>();

        // 화면에 표시할 리스트 (IsDeleted만 필터링)
        public ObservableCollection<DisciplineSupervisorModel> ActiveDisciplineSupervisors { get; } = new ObservableCollection<DisciplineSupervisorModel>();

        /// <summary>
        /// The generated property re-evaluates DeleteDisciplineSupervisorCommand whenever the
        /// selection changes, so the delete button follows the selection.
        /// </summary>
        [ObservablePropertyAttribute]
        [NotifyCanExecuteChangedFor(nameof(DeleteDisciplineSupervisorCommand))]
        private DisciplineSupervisorModel? _selectedDisciplineSupervisor;

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one, so only the
        /// current supervisor's date edits refresh DurationDays. Delete availability is also
        /// rechecked here because it depends on the new model's Id.
        /// </summary>
        partial void OnCurrentSupervisorChanged(SupervisorsModel? oldValue, SupervisorsModel newValue)
        {
            if (oldValue is System.ComponentModel.INotifyPropertyChanged oldNotifier)
            {
                oldNotifier.PropertyChanged -= CurrentSupervisor_PropertyChanged;
            }
            if (newValue is System.ComponentModel.INotifyPropertyChanged newNotifier)
            {
                newNotifier.PropertyChanged += CurrentSupervisor_PropertyChanged;
            }
            DeleteCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(nameof(DurationDays));
        }

        private void CurrentSupervisor_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SupervisorsModel.SupervisionStartDate) || 
                e.PropertyName == nameof(SupervisorsModel.SupervisionEndDate))
            {
                OnPropertyChanged(nameof(DurationDays));
            }
        }

        /// <summary>
        /// Gives an inclusive day count. For example, start 1 March and end 3 March gives 2 + 1 =
        /// 3, shown as "3 일간". An end one day before the start gives 0 and the error text. If
        /// either date is missing, the result is empty.
        /// </summary>
        public string DurationDays
        {
            get
            {
                var start = CurrentSupervisor?.SupervisionStartDate;
                var end = CurrentSupervisor?.SupervisionEndDate;
                if (start.HasValue && end.HasValue)
                {
                    double diff = (end.Value - start.Value).TotalDays + 1;
                    return diff >= 1 ? $"{diff:N0} 일간" : "기간 오류";
                }
                return string.Empty;
            }
        }

        public SupervisorsViewModel(int projectId)
        {
            _currentProjectId = projectId;
            _supervisorDataAccess = new Data.SupervisorDataAccess();
            _disciplineDataAccess = new Data.DisciplineSupervisorDataAccess();
            _setupRepo = new Data.SetupRepository();

            // Load errors are shown in a message box instead of being thrown, so construction
            // always completes.
            LoadData();
        }

        private void LoadData()
        {
            if (_currentProjectId == 0)
            {
                CurrentSupervisor = new SupervisorsModel { ProjectId = 0 };
                return;
            }

            try
            {
                // 총괄 감리자 조회
                var supervisor = _supervisorDataAccess.GetSupervisorByProjectId(_currentProjectId);
                // When nothing is stored, a new model tied to this project is used, so the form
                // starts blank instead of null.
                if (supervisor == null)
                {
                    supervisor = new SupervisorsModel { ProjectId = _currentProjectId };
                }
                CurrentSupervisor = supervisor;

                // 전체 공종 조회
                var disciplines = _disciplineDataAccess.GetDisciplineSupervisorsByProjectId(_currentProjectId) ?? new List<DisciplineSupervisorModel>();
                
                // Both lists are cleared before refilling so a reload does not duplicate rows.
                AllDisciplineSupervisors.Clear();
                ActiveDisciplineSupervisors.Clear();

                foreach (var disc in disciplines)
                {
                    AllDisciplineSupervisors.Add(disc);
                    if (!disc.IsDeleted)
                    {
                        ActiveDisciplineSupervisors.Add(disc);
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"감리자 정보를 불러오는 중 오류가 발생했습니다:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void Save()
        {
            // The name is the only required field. The null-conditional also treats a missing
            // model as invalid.
            if (string.IsNullOrWhiteSpace(CurrentSupervisor?.SupervisorName))
            {
                CustomMessageBox.Show("총괄 감리자 이름은 필수 입력 항목입니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            try
            {
                // 저장 전 공종 목록 준비
                foreach (var disc in AllDisciplineSupervisors)
                {
                    // Stamps the project id on every row, including rows added in this session.
                    disc.ProjectId = _currentProjectId;
                }

                // Keeps stored rows (Id > 0) even when they are flagged deleted, so the deletion
                // is persisted. Keeps new rows only when they are not deleted. For example, a
                // stored row with Id 5 that is flagged is sent, while a new row with Id 0 is sent
                // only if it is not deleted.
                var disciplinesToSave = AllDisciplineSupervisors.Where(d => d.Id > 0 || !d.IsDeleted).ToList();

                // 데이터 저장
                _supervisorDataAccess.SaveSupervisor(CurrentSupervisor, _currentProjectId);
                _disciplineDataAccess.SaveAllDisciplineSupervisors(disciplinesToSave, _currentProjectId);

                CustomMessageBox.Show("감리자 정보가 저장되었습니다.", "성공", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 중 오류가 발생했습니다:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Enabled only when the loaded supervisor has a positive Id. The window to close arrives
        /// as the command parameter.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanDelete))]
        private void Delete(Window? window)
        {
            var result = CustomMessageBox.Show("전체 감리자 정보를 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm);
            if (!result) return;

            try
            {
                // Soft-deletes the supervisor and then the project's discipline rows. Resetting
                // CurrentSupervisor afterwards disables this command through
                // OnCurrentSupervisorChanged.
                _supervisorDataAccess.SoftDeleteSupervisor(CurrentSupervisor.Id);
                _disciplineDataAccess.SoftDeleteByProjectId(_currentProjectId);

                AllDisciplineSupervisors.Clear();
                ActiveDisciplineSupervisors.Clear();
                CurrentSupervisor = new SupervisorsModel { ProjectId = _currentProjectId };

                CustomMessageBox.Show("삭제가 완료되었습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                // The window closes only after both deletes succeed. On failure it stays open with
                // the error shown.
                window?.Close();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"삭제 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private bool CanDelete() => CurrentSupervisor?.Id > 0;

        [RelayCommand]
        private void LoadMyData()
        {
            try
            {
                // Copies the stored defaults into the current model, turning nulls into empty
                // strings. ResponsiblePerson also takes the supervisor name.
                var setup = _setupRepo.LoadSetup();
                if (setup != null)
                {
                    CurrentSupervisor.SupervisorName = setup.SupervisorName ?? "";
                    CurrentSupervisor.LicenseNumber = setup.LicenseNumber ?? ""; 
                    CurrentSupervisor.ResponsiblePerson = setup.SupervisorName ?? ""; 
                    CustomMessageBox.Show("기본 설정에서 감리자 정보를 불러왔습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                }
                else
                {
                    CustomMessageBox.Show("설정된 기본 정보가 없습니다.\n환경 설정에서 감리자 정보를 먼저 등록해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"내 정보 불러오기 실패:\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void AddDisciplineSupervisor()
        {
            // Id is left unset, so the row counts as unsaved until Save. That decides how it is
            // deleted and filtered.
            var newDisc = new DisciplineSupervisorModel
            {
                ProjectId = _currentProjectId,
                DisciplineName = "새 공종",
                SupervisorName = "",
                SupervisionStartDate = DateTime.Today,
                SupervisionEndDate = DateTime.Today
            };
            // Adding the same instance to both lists keeps grid edits visible to Save.
            AllDisciplineSupervisors.Add(newDisc);
            ActiveDisciplineSupervisors.Add(newDisc);
        }

        [RelayCommand(CanExecute = nameof(CanDeleteDisciplineSupervisor))]
        private void DeleteDisciplineSupervisor()
        {
            if (SelectedDisciplineSupervisor == null) return;

            var result = CustomMessageBox.Show(
                $"선택한 '{SelectedDisciplineSupervisor.DisciplineName}' 감리자 정보를 삭제하시겠습니까?", 
                "삭제 확인", 
                CustomMessageBox.MessageBoxType.Confirm);
            if (!result) return;

            // Stored rows are only flagged and hidden, so Save can persist the deletion. Unsaved
            // rows are dropped from both lists because there is nothing to delete in storage.
            if (SelectedDisciplineSupervisor.Id > 0)
            {
                SelectedDisciplineSupervisor.IsDeleted = true;
                ActiveDisciplineSupervisors.Remove(SelectedDisciplineSupervisor);
            }
            else
            {
                AllDisciplineSupervisors.Remove(SelectedDisciplineSupervisor);
                ActiveDisciplineSupervisors.Remove(SelectedDisciplineSupervisor);
            }

            // Clearing the selection disables the delete command again.
            SelectedDisciplineSupervisor = null;
        }

        private bool CanDeleteDisciplineSupervisor() => SelectedDisciplineSupervisor != null;

        [RelayCommand]
        private void Close(Window? window)
        {
            // Closes the given window, if any, without saving.
            window?.Close();
        }
    }
}
