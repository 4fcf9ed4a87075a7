/*
 * Backs a WPF form for recording one stage's checklist results for a project and a `_dongId`,
 * keyed by a stage and an inspection period. The public constructors choose Create or Edit mode.
 * Initialization then loads the project header and either fresh checklist items for the stage or
 * the rows already stored for the given period, and wraps `StepItems` in a filtered collection
 * view. Commands edit only the in-memory list (bulk status, adding items through a selection
 * dialog, removing checked rows). Only the save and delete actions touch the repository, and both
 * use the remembered original period as the key.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Chicklist.ViewModels
{
    public partial class CLStepInputViewModel : ObservableObject
    {
        private readonly StepRepository _repo;
        private readonly int _projectId;
        private readonly int _dongId;

        private readonly CLStepInputMode _mode;
        /// <summary>
        /// Period under which this form's rows are currently stored in the repository. Save and
        /// delete use it as the key, so changing `PeriodStart` or `PeriodEnd` and saving moves the
        /// rows to the new period rather than duplicating them.
        /// </summary>
        private DateTime? _originalPeriodStart;
        private DateTime? _originalPeriodEnd;

        [ObservableProperty]
        private string _stageName = string.Empty;

        [ObservableProperty]
        private string _projectName = string.Empty;

        [ObservableProperty]
        private string _architecturalOwner = string.Empty;

        [ObservableProperty]
        private string _supervisionType = string.Empty;

        [ObservableProperty]
        private string _chiefSupervisor = string.Empty;

        [ObservableProperty]
        private ObservableCollection<string> _disciplineSupervisors = new ObservableCollection<string>();

        [ObservableProperty]
        private string _selectedDisciplineSupervisor = string.Empty;

        [ObservableProperty]
        private ObservableCollection<ChecklistItemStep> _stepItems = new ObservableCollection<ChecklistItemStep>();

        /// <summary>
        /// Assigned at the end of `InitializeData`, so it is null while the constructor runs, which
        /// is why callers check it before refreshing.
        /// </summary>
        [ObservableProperty]
        private ICollectionView _stepItemsView = null!;

        public ObservableCollection<string> WorkTypeFilters { get; } = new ObservableCollection<string>
        {
            "전체보기",
            "기본업무",
            "기본외업무"
        };

        /// <summary>
        /// Any value other than the two work-type names makes `StepFilter` show every row, so the
        /// first entry acts as "show all".
        /// </summary>
        [ObservableProperty]
        private string _selectedWorkTypeFilter = "전체보기";

        [ObservableProperty]
        private DateTime? _issuedDate = DateTime.Today;

        [ObservableProperty]
        private string _documentNumber = string.Empty;

        [ObservableProperty]
        private int _documentSeq;

        [ObservableProperty]
        private bool _isBasicChecked;

        [ObservableProperty]
        private bool _isNonBasicChecked;

        [ObservableProperty]
        private DateTime? _periodStart;

        [ObservableProperty]
        private DateTime? _periodEnd;

        [ObservableProperty]
        private string _category = null!;

        private bool _isAllSelected;
        /// <summary>
        /// Toggling this walks the filtered view rather than `StepItems`, so only visible rows
        /// change. For example, with the second filter active, the rows of the other work type keep
        /// their selection.
        /// </summary>
        public bool IsAllSelected
        {
            get => _isAllSelected;
            set
            {
                // `SetProperty` returns false when the value is unchanged, so setting the same
                // value again does not re-apply it to the rows.
                if (SetProperty(ref _isAllSelected, value))
                {
                    if (StepItemsView != null)
                    {
                        foreach (ChecklistItemStep item in StepItemsView.Cast<ChecklistItemStep>())
                        {
                            item.IsSelected = value;
                        }
                    }
                }
            }
        }

        public int StageId { get; }

        public ICommand SaveCommand { get; }
        public ICommand DeleteCommand { get; }
        public ICommand DeleteSelectedCommand { get; }
        public ICommand ApplyAllCommand { get; }
        public ICommand CloseCommand { get; }
        public ICommand AddItemCommand { get; }
        public ICommand ApplyAllStatusCommand { get; }

        public Action? OnSaved { get; set; }
        public Action? CloseAction { get; set; }

        public CLStepInputViewModel(
            StepRepository repo,
            int projectId,
            int stageId,
            string stageName,
            int dongId)
            : this(repo, projectId, stageId, stageName, CLStepInputMode.Create, null, null, dongId)
        {
        }

        /// <summary>
        /// Edit-mode entry point; its non-nullable period parameters guarantee both original period
        /// fields have values, which `DeleteCLStep` relies on.
        /// </summary>
        public CLStepInputViewModel(
            StepRepository repo,
            int projectId,
            int stageId,
            string stageName,
            DateTime periodStart,
            DateTime periodEnd,
            int dongId)
            : this(repo, projectId, stageId, stageName, CLStepInputMode.Edit, periodStart, periodEnd, dongId)
        {
        }

        private CLStepInputViewModel(
            StepRepository repo,
            int projectId,
            int stageId,
            string stageName,
            CLStepInputMode mode,
            DateTime? periodStart,
            DateTime? periodEnd,
            int dongId)
        {
            _repo = repo ?? throw new ArgumentNullException(nameof(repo));
            _projectId = projectId;
            _dongId = dongId;
            _mode = mode;

            StageId = stageId;
            StageName = stageName ?? string.Empty;

            // The period must be set before `InitializeData`, because `LoadExistingCLSteps` reads
            // `PeriodStart` and `PeriodEnd` to find the stored rows.
            PeriodStart = periodStart;
            PeriodEnd = periodEnd;
            _originalPeriodStart = periodStart;
            _originalPeriodEnd = periodEnd;

            SaveCommand = new RelayCommand(SaveCLStep);
            // `DeleteCommand` can execute only in Edit mode, so deletion never runs with null
            // original periods.
            DeleteCommand = new RelayCommand(
                DeleteCLStep,
                () => _mode == CLStepInputMode.Edit);
            DeleteSelectedCommand = new RelayCommand(DeleteSelectedItems);
            ApplyAllCommand = new RelayCommand(OpenApplyAllWindow);
            ApplyAllStatusCommand = new RelayCommand<string>(ApplyAllStatusLogic);

            CloseCommand = new RelayCommand<Window>(win =>
            {
                win?.Close();
            });

            AddItemCommand = new RelayCommand(OpenItemSelectWindow);

            Category = "단계";

            InitializeData();
        }

        /// <summary>
        /// The view is created after the items are loaded. The loaders clear and refill the same
        /// `StepItems` instance, so the default view stays bound to it.
        /// </summary>
        private void InitializeData()
        {
            LoadProjectInfo();
            LoadDisciplineSupervisors();

            if (_mode == CLStepInputMode.Create)
            {
                LoadChecklistItems();
            }
            else
            {
                LoadExistingCLSteps();
            }

            StepItemsView = CollectionViewSource.GetDefaultView(StepItems);
            // From here on, `StepFilter` decides visibility and is re-run by every `Refresh` call.
            StepItemsView.Filter = StepFilter;
        }

        private void LoadProjectInfo()
        {
            var project = _repo.GetProjectById(_projectId);
            if (project == null)
                return;

            ProjectName = project.ProjectName ?? string.Empty;
            ArchitecturalOwner = project.ArchitecturalOwner ?? string.Empty;
            // Falls back to a fixed label when the repository returns no name for the supervision
            // type.
            SupervisionType = _repo.GetSupervisionTypeName(project.SupervisionTypeId) ?? "미지정";
            ChiefSupervisor = _repo.GetChiefSupervisorName(_projectId);
        }

        private void LoadDisciplineSupervisors()
        {
            DisciplineSupervisors.Clear();
            var disciplineSupervisor = _repo.GetDisciplineSupervisorName(_projectId);
            // Blank or whitespace names are skipped, leaving the list empty and the selection at
            // its empty default.
            if (!string.IsNullOrWhiteSpace(disciplineSupervisor))
            {
                DisciplineSupervisors.Add(disciplineSupervisor);
                SelectedDisciplineSupervisor = disciplineSupervisor;
            }
        }

        /// <summary>
        /// Create mode: fills the list with the stage's checklist items for the project's
        /// supervision type and resets each to 0, the unmarked status that `SaveCLStep` does not
        /// store. A missing project leaves the list empty.
        /// </summary>
        private void LoadChecklistItems()
        {
            StepItems.Clear();

            var project = _repo.GetProjectById(_projectId);
            if (project == null)
                return;

            var checklistItems = _repo.GetChecklistItemsByStage(StageId, project.SupervisionTypeId);

            foreach (var item in checklistItems)
            {
                item.IsCompliant = 0;
                StepItems.Add(item);
            }
        }

        /// <summary>
        /// Edit mode: rebuilds rows from stored records for the project, stage, period and
        /// `_dongId`. Document number, sequence and issue date are taken from the first record
        /// only, on the basis that every row saved together shares them.
        /// </summary>
        private void LoadExistingCLSteps()
        {
            if (!PeriodStart.HasValue || !PeriodEnd.HasValue)
                return;

            StepItems.Clear();

            var clSteps = _repo.GetCLStepsByStageAndPeriod(_projectId, StageId, PeriodStart.Value, PeriodEnd.Value, _dongId);
            if (!clSteps.Any())
                return;

            var firstCLStep = clSteps.First();

            DocumentNumber = firstCLStep.DocumentNumber;
            DocumentSeq = firstCLStep.DocumentSeq;

            // Issued dates are stored as text; if the text does not parse, `IssuedDate` keeps its
            // default of today.
            if (DateTime.TryParse(firstCLStep.IssuedDate, out DateTime issuedDate))
            {
                IssuedDate = issuedDate;
            }

            foreach (var clStep in clSteps)
            {
                // Stored records are mapped back to `ChecklistItemStep` using the record's
                // checklist item ID as `ItemId`, so saving again writes the same item references.
                var stepItem = new ChecklistItemStep
                {
                    ItemId = clStep.ChecklistItemStepId,
                    SupervisionType = clStep.SupervisionTypeId,
                    WorkType = clStep.WorkTypeId,
                    WorkTypeName = clStep.WorkTypeName,
                    ReviewCategory = clStep.ReviewCategory,
                    ReviewDetail = clStep.ReviewDetail,
                    IsCompliant = clStep.IsCompliant,
                    ActionRequired = clStep.ActionRequired
                };

                StepItems.Add(stepItem);
            }
        }

        private bool StepFilter(object obj)
        {
            // Anything that is not a `ChecklistItemStep` is hidden.
            if (obj is not ChecklistItemStep item)
                return false;

            return SelectedWorkTypeFilter switch
            {
                "기본업무" => item.WorkTypeName == "기본업무",
                "기본외업무" => item.WorkTypeName == "기본외업무",
                _ => true
            };
        }

        private void OpenApplyAllWindow()
        {
            // The dialog shares this view model as its `DataContext`, so its checkboxes and status
            // buttons bind directly to `IsBasicChecked`, `IsNonBasicChecked` and
            // `ApplyAllStatusCommand`.
            var win = new CLStepApplyAllWindow
            {
                DataContext = this,
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
            };

            win.ShowDialog();
        }

        /// <summary>
        /// Applies a status to every row in `StepItems`, including rows hidden by the filter.
        /// Example: with `IsBasicChecked` true, `IsNonBasicChecked` false and parameter "2", only
        /// rows whose `WorkType` is 1 get `IsCompliant` 2. A non-numeric parameter changes nothing.
        /// </summary>
        private void ApplyAllStatusLogic(string statusValue)
        {
            if (!int.TryParse(statusValue, out int selectedStatus))
                return;

            foreach (var item in StepItems)
            {
                // `WorkType` 1 is the basic work type; every other value counts as non-basic,
                // matching the name mapping in `OpenItemSelectWindow`.
                bool itemIsBasic = (item.WorkType == 1);
                if ((IsBasicChecked && itemIsBasic) || (IsNonBasicChecked && !itemIsBasic))
                {
                    item.IsCompliant = selectedStatus;
                }
            }
            StepItemsView?.Refresh();
        }

        private void OpenItemSelectWindow()
        {
            try
            {
                // The IDs already in the list are passed to the selection view model along with
                // the stage's full item set.
                var selectedIds = StepItems.Select(x => x.ItemId).ToList();
                var project = _repo.GetProjectById(_projectId);
                var availableRawItems = _repo.GetChecklistItemsByStage(StageId, project.SupervisionTypeId);

                var viewModel = new CLStepItemSelectViewModel(availableRawItems, selectedIds);
                var win = new CLStepItemSelectWindow
                {
                    DataContext = viewModel,
                    Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive)
                };

                if (win.ShowDialog() == true)
                {
                    // Only items checked in the dialog are read, and only when the dialog returns
                    // true; cancelling adds nothing.
                    var checkedUiItems = viewModel.AvailableItems.Where(x => x.IsSelected).ToList();

                    foreach (var uiItem in checkedUiItems)
                    {
                        // New rows start unmarked (0), so they are not saved until a status is
                        // set, and their work-type name is derived from `WorkTypeId` so that
                        // `StepFilter` can match them.
                        var newMainItem = new ChecklistItemStep
                        {
                            ItemId = uiItem.ChecklistItemStepId,
                            ReviewCategory = uiItem.ReviewCategory,
                            ReviewDetail = uiItem.ReviewDetail,
                            WorkType = uiItem.WorkTypeId,
                            WorkTypeName = (uiItem.WorkTypeId == 1) ? "기본업무" : "기본외업무",
                            SupervisionType = uiItem.SupervisionTypeId,
                            IsCompliant = 0,
                            IsSelected = false
                        };

                        StepItems.Add(newMainItem);
                    }

                    if (checkedUiItems.Count > 0)
                    {
                        StepItemsView?.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"오류 발생: {ex.Message}", "오류");
            }
        }

        /// <summary>
        /// Saves by replacement: it deletes all rows for the original period, then inserts one
        /// `CLStep` for each marked item. Without the delete, saving twice would duplicate rows.
        /// </summary>
        private void SaveCLStep()
        {
            if (!PeriodStart.HasValue || !PeriodEnd.HasValue)
            {
                CustomMessageBox.Show("점검 기간을 입력하세요.", "알림");
                return;
            }

            try
            {
                var disciplineSupervisorId = _repo.GetDisciplineSupervisorId(_projectId);

                // Only statuses 1 to 3 count as marked; rows left at 0 are dropped from the saved
                // set.
                var items = StepItems
                    .Where(i => i.IsCompliant >= 1 && i.IsCompliant <= 3)
                    .ToList();

                if (!items.Any())
                {
                    CustomMessageBox.Show("적합/부적합/해당없음 중 하나라도 체크된 항목이 있어야 저장 가능합니다.", "저장 불가");
                    return;
                }

                // In Create mode, the first save has no original period and skips the delete.
                // After that save, the originals are set, so later saves replace the rows.
                if (_originalPeriodStart.HasValue && _originalPeriodEnd.HasValue)
                {
                    _repo.DeleteCLStepsByStageAndPeriod(_projectId, StageId, _originalPeriodStart.Value, _originalPeriodEnd.Value, _dongId);
                }

                foreach (var item in items)
                {
                    var clStep = new CLStep
                    {
                        ProjectId = _projectId,
                        DongId = _dongId,
                        SupervisionTypeId = item.SupervisionType,
                        StageId = StageId,
                        WorkTypeId = item.WorkType,
                        ChecklistItemStepId = item.ItemId,
                        DocumentNumber = DocumentNumber,
                        DocumentSeq = DocumentSeq,
                        IssuedDate = IssuedDate?.ToString("yyyy-MM-dd"),
                        PeriodStart = PeriodStart?.ToString("yyyy-MM-dd"),
                        PeriodEnd = PeriodEnd?.ToString("yyyy-MM-dd"),
                        IsCompliant = item.IsCompliant,
                        ActionRequired = item.ActionRequired ?? string.Empty,
                        Category = "단계",
                        DisciplineSupervisorId = disciplineSupervisorId,
                        CreatedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                        ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };

                    _repo.InsertCLStep(clStep);
                }

                // Remembering the new period makes the next save or delete target the rows just
                // written.
                _originalPeriodStart = PeriodStart;
                _originalPeriodEnd = PeriodEnd;

                // `OnSaved` runs before the success message, so the owner is notified even while
                // the message is still showing.
                OnSaved?.Invoke();
                CustomMessageBox.Show("저장되었습니다.", "성공");
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"저장 실패: {ex.Message}", "오류");
            }
        }

        private void DeleteCLStep()
        {
            if (!CustomMessageBox.Show("DB에서 해당 기간의 모든 데이터를 영구 삭제하시겠습니까?", "데이터 삭제 확인", CustomMessageBox.MessageBoxType.Confirm))
                return;

            try
            {
                // Deletes using the original period, not the edited one, so it removes what was
                // loaded or last saved, then closes the form through `CloseAction`.
                _repo.DeleteCLStepsByStageAndPeriod(_projectId, StageId, _originalPeriodStart!.Value, _originalPeriodEnd!.Value, _dongId);
                CustomMessageBox.Show("삭제되었습니다.", "알림");
                CloseAction?.Invoke();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"삭제 실패: {ex.Message}", "오류");
            }
        }

        private void DeleteSelectedItems()
        {
            // Copied with `ToList` so that removing rows from `StepItems` does not modify the
            // sequence being enumerated.
            var selectedItems = StepItems.Where(x => x.IsSelected).ToList();

            if (!selectedItems.Any())
            {
                CustomMessageBox.Show("삭제할 항목을 체크박스로 선택해 주세요.", "알림");
                return;
            }

            if (!CustomMessageBox.Show($"선택한 {selectedItems.Count}개의 항목을 화면에서 제거하시겠습니까?\n(저장을 눌러야 최종 반영됩니다.)", "항목 제거 확인", CustomMessageBox.MessageBoxType.Confirm))
                return;

            foreach (var item in selectedItems)
            {
                // Removes rows from the in-memory list only; the repository changes only on the
                // next save, which rewrites the period without them.
                StepItems.Remove(item);
            }
        }

        /// <summary>
        /// Hook generated for the observable property; re-running the filter makes the view reflect
        /// the new work-type choice. The null check covers the case where the view does not exist
        /// yet.
        /// </summary>
        partial void OnSelectedWorkTypeFilterChanged(string value)
        {
            StepItemsView?.Refresh();
        }
    }
}
