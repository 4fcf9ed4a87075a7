/*
 * Backs a WPF window that lists one project's step rows grouped by dong, stage and period, and
 * lets the user add, edit, delete, renumber and print them. The constructor loads the project, the
 * supervisor names and the rows. LoadStepItems rebuilds the rows, the dong filter entries and a
 * grouped, filtered collection view, and it runs again after every dialog or database change.
 * Group check states live in GroupSelectionStates, keyed by dong, stage id and period text, and
 * these states alone enable delete and edit. Printing takes either the rows whose IsSelected is
 * set or the stage options bound from the print dialog, then writes a QuestPDF file to the temp
 * folder and shows it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class CLStepViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies rows, project data, supervisor names and document sequences; its
        /// ConnectionString is reused to build the setup and stage repositories.
        /// </summary>
        private readonly StepRepository _repo;
        private readonly ProjectRepository _projectRepo;
        /// <summary>
        /// Scopes every load, delete and renumber call to this one project for the lifetime of the
        /// view model.
        /// </summary>
        private readonly int _projectId;
        /// <summary>
        /// Created in the constructor and read for the document number switch, the prefix and the
        /// report fonts.
        /// </summary>
        private readonly SetupRepository _setupRepository;
        
        /// <summary>
        /// Cleared and refilled in place by LoadStepItems rather than replaced, so the default
        /// collection view over it stays tied to the same instance.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<StepItem> _stepItems = new();

        /// <summary>
        /// Holds the check state of each group. A key is added only when a group checkbox is
        /// toggled, and every reload clears the dictionary, so all groups start unchecked. Delete
        /// and edit availability comes from these values, not from the rows' IsSelected flags.
        /// </summary>
        public Dictionary<StepGroupKey, bool> GroupSelectionStates { get; } = new();

        /// <summary>
        /// The list binds to this grouped view over StepItems; its filter reads SelectedDongFilter
        /// each time it is evaluated.
        /// </summary>
        [ObservableProperty]
        private ICollectionView? _stepItemsView;

        [ObservableProperty]
        private ProjectModel? _selectedProject;

        /// <summary>
        /// Its first entry is always the show-all label, followed by the distinct non-blank dong
        /// names of the listed rows in ascending order.
        /// </summary>
        [ObservableProperty] 
        private ObservableCollection<string> _dongFilters = new();

        /// <summary>
        /// Shows every row when it equals the first DongFilters entry or is empty; any change
        /// refreshes the view through OnSelectedDongFilterChanged.
        /// </summary>
        [ObservableProperty] 
        private string _selectedDongFilter = "전체보기";

        /// <summary>
        /// Being computed, it raises no change notice by itself, so the constructor raises one by
        /// hand after SelectedProject is set.
        /// </summary>
        public string CurrentProjectName => SelectedProject?.ProjectName ?? "선택된 프로젝트 없음";

        // [선택 상태 감시] 어떤 행이든 체크박스가 바뀌면 삭제/수정 버튼을 갱신
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(DeleteStepItemCommand))]
        [NotifyCanExecuteChangedFor(nameof(EditCLStepCommand))]
        private StepItem? _selectedStepItem;

        /// <summary>
        /// IsLogChecked and IsChecklistChecked choose the report type: both set gives the combined
        /// report, the log flag alone gives the log, and any other combination prints the
        /// checklist.
        /// </summary>
        [ObservableProperty]
        private bool _isLogChecked;

        [ObservableProperty]
        private bool _isChecklistChecked;

        [ObservableProperty]
        private bool _isAllStages;

        /// <summary>
        /// On the print path without selected rows, this flag turns on stage filtering, and the
        /// three stage flags below choose which stage names are kept.
        /// </summary>
        [ObservableProperty]
        private bool _isPartialStages;

        [ObservableProperty]
        private bool _isPreStage;

        [ObservableProperty]
        private bool _isProgressStage;

        [ObservableProperty]
        private bool _isCompletionStage;

        /// <summary>
        /// Passed to the PDF document; the selected-rows print path overwrites both flags from the
        /// checklist option window's result.
        /// </summary>
        [ObservableProperty]
        private bool _showDocNum;

        [ObservableProperty]
        private bool _showPageNum;

        /// <summary>
        /// Filled in LoadProjectManagerInfo, falling back to the unassigned label when the lookup
        /// returns null, and printed on the report.
        /// </summary>
        [ObservableProperty]
        private string _chiefSupervisor = "미지정";

        [ObservableProperty]
        private string _selectedDisciplineSupervisor = "미지정";

        /// <summary>
        /// The delete and edit commands carry can-execute checks, which must be re-queried through
        /// RefreshCommandStates whenever GroupSelectionStates changes.
        /// </summary>
        public IRelayCommand LoadStepItemsCommand { get; }
        public IRelayCommand DeleteStepItemCommand { get; }
        public IRelayCommand OrganizeDocumentNumbersCommand { get; }
        public IRelayCommand<object> ToggleGroupSelectionCommand { get; }
        public IRelayCommand OpenCLStepInputCommand { get; }
        public IRelayCommand EditCLStepCommand { get; }
        public IRelayCommand OpenPrintOptionCommand { get; }
        public IRelayCommand CloseWindowCommand { get; }
        /// <summary>
        /// Set by the hosting view; CloseWindowCommand invokes it, and nothing happens while it is
        /// unset.
        /// </summary>
        public Action? CloseAction { get; set; }
        public CLStepViewModel(StepRepository repo, ProjectRepository projectRepo, int projectId)
        {
            _repo = repo ?? throw new ArgumentNullException(nameof(repo));
            _projectRepo = projectRepo ?? throw new ArgumentNullException(nameof(projectRepo));
            _projectId = projectId;

            try
            {
                // The project is loaded first, before any command exists; if this or any later
                // step throws, the exception leaves the constructor.
                SelectedProject = _repo.GetProjectById(projectId);

                OnPropertyChanged(nameof(CurrentProjectName));
                _setupRepository = new SetupRepository(_repo.ConnectionString);
                // The commands must be created before LoadStepItems, because that method ends by
                // calling NotifyCanExecuteChanged on the delete and edit commands.
                ToggleGroupSelectionCommand = new RelayCommand<object>(ToggleGroupSelection);
                LoadStepItemsCommand = new RelayCommand(LoadStepItems);
                DeleteStepItemCommand = new RelayCommand(DeleteSelectedStepItem, CanDeleteStepItem);
                EditCLStepCommand = new RelayCommand(EditCLStep, CanEditCLStep);
                OrganizeDocumentNumbersCommand = new RelayCommand(OrganizeDocumentNumbers);
                OpenCLStepInputCommand = new RelayCommand(OpenCLStepInput);
                OpenPrintOptionCommand = new RelayCommand(OpenPrintOption);
                CloseWindowCommand = new RelayCommand(CloseWindow);

                LoadProjectManagerInfo();
                LoadStepItems();
            }
            catch (Exception) { throw; } // 여는 쪽(MainWindowViewModel.CheckListStep)이 오류를 알리고 창을 열지 않는다
        }
        private void LoadProjectManagerInfo()
        {
            // 1. 책임감리원 정보 로드
            ChiefSupervisor = _repo.GetChiefSupervisorName(_projectId) ?? "미지정";
            
            // 2. 공종감리원 정보 로드
            SelectedDisciplineSupervisor = _repo.GetDisciplineSupervisorName(_projectId) ?? "미지정";
        }
        /// <summary>
        /// Rebuilds the screen state from the database: the dong filter list, the rows, the group
        /// check states and the grouped view, and then re-evaluates the buttons. Clearing the group
        /// states means every reload drops the user's group selection. Errors are shown in a
        /// message box instead of propagating.
        /// </summary>
        private void LoadStepItems()
        {
            try
            {
                var items = _repo.GetCLStepItems(_projectId);
                DongFilters.Clear();
                DongFilters.Add("전체보기");

                StepItems.Clear();
                GroupSelectionStates.Clear(); // 그룹별 선택 상태도 초기화합니다.
                
                // Only rows whose IsCompliant is 1, 2 or 3 are listed. For example, a row with 0
                // or 4 is left out of both the list and the dong filter.
                if (items != null && items.Any())
                {
                    // 필터: IsCompliant 1~3, 정렬: 동 -> 단계 -> 기간시작일
                    var sortedItems = items
                        .Where(i => i.IsCompliant >= 1 && i.IsCompliant <= 3) 
                        .OrderBy(i => i.DongName)
                        .ThenBy(i => i.StageId)
                        .ThenBy(i => i.PeriodStart)
                        .ToList();

                    foreach (var item in sortedItems)
                    {
                        // Resetting the row checks means a reload also empties the selection used
                        // by the print path.
                        item.IsSelected = false; // 초기 선택 상태 false
                        StepItems.Add(item);
                    }

                    // Rows with a blank dong name stay in the list but get no filter entry.
                    var uniqueDongs = sortedItems.Select(x => x.DongName).Where(d => !string.IsNullOrWhiteSpace(d)).Distinct().OrderBy(d => d);
                    foreach (var dong in uniqueDongs) DongFilters.Add(dong);
                }

                // Setting the filter back to show-all fires the change handler only if another
                // dong was chosen before.
                SelectedDongFilter = "전체보기";
                // GetDefaultView returns the same view for the same collection, so repeated
                // reloads reuse one view and reassign its filter and groups.
                StepItemsView = CollectionViewSource.GetDefaultView(StepItems);
                // The filter reads SelectedDongFilter when it runs, so a Refresh is all that is
                // needed after the selection changes.
                StepItemsView.Filter = obj => {
                    if (obj is not StepItem item) return false;
                    if (string.IsNullOrEmpty(SelectedDongFilter) || SelectedDongFilter == "전체보기") return true;
                    return item.DongName == SelectedDongFilter;
                };
                // The groups are cleared first so that repeated reloads do not stack duplicate
                // group levels on the reused view.
                StepItemsView.GroupDescriptions.Clear();
                // 동 -> 단계 -> 기간 순서로 그룹화
                StepItemsView.GroupDescriptions.Add(new PropertyGroupDescription("DongName"));
                StepItemsView.GroupDescriptions.Add(new PropertyGroupDescription("StageName"));
                // PeriodRange is also the text that OpenEditWindow and DeleteSelectedStepItem
                // split on " ~ " to recover the start and end dates.
                StepItemsView.GroupDescriptions.Add(new PropertyGroupDescription("PeriodRange"));
                
                RefreshCommandStates();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"데이터 로드 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        /// <summary>
        /// Re-applies the filter. Group check states are kept, including those of groups the new
        /// filter hides, and those states still count toward delete and edit.
        /// </summary>
        partial void OnSelectedDongFilterChanged(string value)
        {
            StepItemsView?.Refresh();
            RefreshCommandStates();
        }

        // 그룹 체크박스 클릭 시 호출 (하위 아이템 전체 제어)
        private void ToggleGroupSelection(object group)
        {
            // The command parameter must be the WPF group object; any other value is ignored.
            if (group is not CollectionViewGroup collectionGroup)
                return;

            // 그룹 내부 대표 아이템 찾기 (동/단계/기간 확인용)
            var firstItem = GetFirstLeafItem(collectionGroup);
            if (firstItem == null)
                return;

            // The key is rebuilt from the group's first row, so the rows of a period group share
            // dong, stage id and period text. For a group above the period level, the key is that
            // of its first period group, while every row below it is still set.
            var key = new StepGroupKey(firstItem.DongName, firstItem.StageId, firstItem.PeriodRange);

            // 현재 상태 토글
            bool isCurrentlyChecked = GroupSelectionStates.TryGetValue(key, out var current) && current;
            bool newState = !isCurrentlyChecked;

            // 상태 딕셔너리 업데이트
            GroupSelectionStates[key] = newState;

            // 그룹의 모든 하위 아이템(Leaf)에 대해 IsSelected 설정
            SetSelectionRecursive(collectionGroup, newState);

            // 버튼 상태 갱신
            RefreshCommandStates();
        }

        // 재귀적으로 하위 그룹을 돌며 StepItem만 찾아 IsSelected 설정
        private void SetSelectionRecursive(CollectionViewGroup group, bool value)
        {
            // Walks the nested groups depth first and sets every row, but leaves the keys of
            // nested groups in GroupSelectionStates unchanged.
            foreach (var item in group.Items)
            {
                if (item is StepItem leaf)
                {
                    leaf.IsSelected = value;
                }
                else if (item is CollectionViewGroup subGroup)
                {
                    SetSelectionRecursive(subGroup, value);
                }
            }
        }

        // 그룹 내부에서 첫 번째 실제 데이터(Item)를 찾아 속성을 추출하는 헬퍼 메서드
        private StepItem? GetFirstLeafItem(CollectionViewGroup group)
        {
            // Searches depth first and returns the first row found; the result is null only when
            // the group and all its subgroups hold no rows.
            foreach (var item in group.Items)
            {
                if (item is StepItem leaf) return leaf;
                if (item is CollectionViewGroup sub)
                {
                    var result = GetFirstLeafItem(sub);
                    if (result != null) return result;
                }
            }
            return null;
        }

        private void RefreshCommandStates()
        {
            DeleteStepItemCommand.NotifyCanExecuteChanged();
            EditCLStepCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Enabled when at least one group key is checked.
        /// </summary>
        private bool CanDeleteStepItem()
        {
            // foreach 대신 LINQ .Any()를 사용하여 단 하나라도 true인 항목이 있는지 확인
            return GroupSelectionStates.Values.Any(v => v);
        }

        /// <summary>
        /// Enabled only when exactly one group is checked; with two checked groups, edit is
        /// disabled while delete stays enabled.
        /// </summary>
        private bool CanEditCLStep()
        {
            // foreach 대신 LINQ를 활용하여 true인 항목이 정확히 1개인지 확인
            return GroupSelectionStates.Values.Count(v => v) == 1;
        }
        /// <summary>
        /// Uses two dialogs in turn: the selection window picks the stage, dong and period, and the
        /// input window then opens with those values. Nothing more happens if the first dialog is
        /// cancelled or returns no stage id.
        /// </summary>
        private void OpenCLStepInput()
        {
            try
            {
                // 현재 활성화된 창을 부모로 설정 (StepListWindow 또는 MainWindow)
                var owner = GetActiveWindow();

                var stageRepo = new StageRepository(_repo.ConnectionString);

                // StepSelectViewModel 생성자 인자 추가 (_repo, _projectRepo 전달)
                var selectVm = new StepSelectViewModel(stageRepo, _repo, _projectRepo, _projectId);
                var selectWindow = new StepSelectWindow 
                { 
                    DataContext = selectVm,
                    Owner = owner // 독립 창 방지
                };

                if (selectWindow.ShowDialog() == true && selectVm.SelectedStageId != null)
                {
                    int stageId = selectVm.SelectedStageId.Value;
                    // A missing dong selection is passed on as id 0.
                    int dongId = selectVm.SelectedDongId ?? 0;

                    var setup = _setupRepository.LoadSetup();

                    var inputVm = new CLStepInputViewModel(
                        _repo,
                        _projectId,
                        stageId,
                        selectVm.SelectedStageName ?? string.Empty, 
                        dongId)
                    {
                        PeriodStart = selectVm.NewPeriodStart,
                        PeriodEnd = selectVm.NewPeriodEnd
                    };

                    // The document number is prefilled only when the setup exists and
                    // UseDocumentNumber is 1.
                    if (setup != null && setup.UseDocumentNumber == 1)
                    {
                        // The next number is one past the project's highest stored sequence. With
                        // a maximum of 7, prefix A and category B, the result is A-B-008; D3 only
                        // pads, so 1000 prints with four digits.
                        int nextSeq = _repo.GetMaxDocumentSeq(_projectId) + 1;
                        string prefix = setup.DocumentNumberPrefix ?? "DOC";
                        // The category is read from the input view model as constructed, with the
                        // default label used when it is null.
                        string cat = inputVm.Category ?? "단계"; 
                        
                        inputVm.DocumentSeq = nextSeq;
                        inputVm.DocumentNumber = $"{prefix}-{cat}-{nextSeq:D3}";
                    }

                    // 입력창 객체 생성 시 Owner 설정
                    var inputWindow = new CLStepInput(inputVm) 
                    { 
                        Owner = owner 
                    };  

                    // OnSaved reloads at once, and the list is loaded again after the dialog
                    // closes, so it is current whether or not a save happened.
                    inputVm.OnSaved = () => 
                    {
                        LoadStepItems(); 
                    };

                    // The input view model closes its own window through this delegate.
                    inputVm.CloseAction = () => inputWindow.Close();
                    
                    inputWindow.ShowDialog();
                    LoadStepItems(); // 창이 닫힌 후 새로고침
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"입력창 오류: {ex.Message}", "에러", CustomMessageBox.MessageBoxType.Warning);
            }
        }
        // 수정 로직
        private void EditCLStep()
        {
            // Takes the first checked group; CanEditCLStep keeps the command enabled only when
            // exactly one exists. Comparing with the default pair catches the case where none is
            // checked.
            var selectedGroup = GroupSelectionStates.FirstOrDefault(x => x.Value == true);
            if (!default(KeyValuePair<StepGroupKey, bool>).Equals(selectedGroup))
            {
                OpenEditWindow(selectedGroup.Key);
            }
        }

        // 편집 창 열기 로직
        private void OpenEditWindow(StepGroupKey key)
        {
            try
                {
                    // Recovers the period dates from the group text. Text without exactly one " ~
                    // " separator, or with dates that do not parse, makes the method return
                    // without any message.
                    var periodParts = key.PeriodRange.Split(new[] { " ~ " }, StringSplitOptions.None);
                    if (periodParts.Length != 2) return;

                    if (DateTime.TryParse(periodParts[0].Trim(), out var start) && 
                        DateTime.TryParse(periodParts[1].Trim(), out var end))
                    {
                        // KeyValuePair 대신 직접 StepItem을 찾아 데이터 확보
                        var targetItem = StepItems.FirstOrDefault(x => 
                            x.DongName == key.DongName && 
                            x.StageId == key.StageId && 
                            x.PeriodRange == key.PeriodRange);

                        // The first row matching all three key parts supplies the stage name, dong
                        // id, document number and category; if no row matches, nothing opens.
                        if (targetItem == null) return;

                        // 문서번호(DocumentSeq)와 공종(Category)을 targetItem에서 가져옴
                        var vm = new CLStepInputViewModel(_repo, _projectId, key.StageId, targetItem.StageName ?? "", start, end, targetItem.DongId);
                        
                        // The stored document number and category are copied onto the form after
                        // construction.
                        vm.DocumentSeq = targetItem.DocumentSeq; 
                        vm.DocumentNumber = targetItem.DocumentNumber;
                        vm.Category = targetItem.Category; 

                        vm.OnSaved = () => LoadStepItems();
                        
                        // The owner window is looked up again when the dialog opens.
                        var inputWindow = new CLStepInput(vm) { Owner = GetActiveWindow() };
                        vm.CloseAction = () => inputWindow.Close();
                        inputWindow.ShowDialog();
                        LoadStepItems(); // 창이 닫힌 후 새로고침
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show($"수정 창 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
                }
        }

        // 선택된 그룹 통합 삭제
        private void DeleteSelectedStepItem()
        {
            // Collects every checked key, including groups that the dong filter currently hides.
            var selectedKeys = GroupSelectionStates.Where(x => x.Value).Select(x => x.Key).ToList();
            if (!selectedKeys.Any()) return;

            if (!CustomMessageBox.Show($"선택한 {selectedKeys.Count}개의 그룹 항목을 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm))
                return;

            try
            {
                foreach (var key in selectedKeys)
                {
                    // 그룹 키 정보를 바탕으로 DB에서 해당 기간/단계의 모든 항목 삭제 호출
                    var periodParts = key.PeriodRange.Split(new[] { " ~ " }, StringSplitOptions.None);
                    // A key whose period text does not yield two parsable dates is skipped, and
                    // the remaining keys are still deleted.
                    if (periodParts.Length != 2 || 
                        !DateTime.TryParse(periodParts[0].Trim(), out var start) || 
                        !DateTime.TryParse(periodParts[1].Trim(), out var end))
                        continue;

                    // 그룹 키의 동 이름으로 DongId 확인 (같은 단계·기간의 다른 동은 삭제하지 않음)
                    int dongId = StepItems.First(x => x.DongName == key.DongName && x.StageId == key.StageId && x.PeriodRange == key.PeriodRange).DongId;
                    // Deletes the database rows of this project, stage, period and dong; the list
                    // is rebuilt once after the loop rather than once per key.
                    _repo.DeleteCLStepsByStageAndPeriod(_projectId, key.StageId, start, end, dongId);
                }
                LoadStepItems(); // 화면 갱신
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"삭제 중 오류 발생: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }
        /// <summary>
        /// Chooses between two print paths. Rows with IsSelected set print as a checklist with
        /// options from the checklist option window. Otherwise the step print window edits this
        /// view model's own flags through its DataContext, and the filtered path is used.
        /// </summary>
        private void OpenPrintOption()
        {
            // 1. 선택된 항목 식별
            var selectedData = StepItems.Where(x => x.IsSelected == true).ToList();
            // 2. 항목 선택 여부에 따른 분기
            if (selectedData.Count > 0)
            {
                // CheckList타입에 인쇄 옵션 같은걸 사용 하기 위해서 CheckList창에서 가져옴 
                var popup = new StepChecklistPrintOptionWindow { Owner = GetActiveWindow() };
                if (popup.ShowDialog() == true)
                {
                    var opt = popup.ResultOptions;
                    this.IsChecklistChecked = true; // 출력 타입은 체크리스트로 고정
                    this.IsLogChecked = false;
                    // These values stay set after printing, so a later print through the other
                    // path starts with them.
                    this.ShowDocNum = opt.ShowDocNum;
                    this.ShowPageNum = opt.ShowPageNum;
                    ExecuteActualPrint(selectedData); // 특정 데이터만 출력
                }
            }
            else
            {
                // 부분 인쇄가 아닌 경우 단계필터 등 대화상자 표시
                var dialog = new StepPrintOptionWindow { DataContext = this, Owner = GetActiveWindow() };
                if (dialog.ShowDialog() == true)
                {
                    ExecuteActualPrint(); // 전체 필터 출력
                }
            }
        }

        /// <summary>
        /// Builds the report rows, picks the type, name and font, writes the PDF and shows it
        /// modally. When specificData is given, those rows print as passed, with no compliance or
        /// stage filter.
        /// </summary>
        private void ExecuteActualPrint(List<StepItem>? specificData = null)
        {
            try
            {
                // QuestPDF needs a license setting before any document is generated.
                QuestPDF.Settings.License = LicenseType.Community;

                List<StepItem> dataToPrint;

                if (specificData != null)
                {
                    dataToPrint = specificData;
                }
                else
                {
                    // This path prints only IsCompliant 1 or 2, which is narrower than the 1 to 3
                    // that LoadStepItems lists, and it does not apply the dong filter.
                    var filtered = StepItems.Where(x => x.IsCompliant == 1 || x.IsCompliant == 2);
                    if (IsPartialStages)
                    {
                        var targetStages = new List<string>();
                        if (IsPreStage) targetStages.Add("공사전단계");
                        if (IsProgressStage) targetStages.Add("공사단계");
                        if (IsCompletionStage) targetStages.Add("공사완료단계");
                        // Stage names are compared as exact strings. With partial stages on and no
                        // stage flag set, the list ends up empty and the no-data message is shown.
                        filtered = filtered.Where(x => targetStages.Contains(x.StageName));
                    }
                    dataToPrint = filtered.ToList();
                }

                if (!dataToPrint.Any())
                {
                    CustomMessageBox.Show("인쇄할 데이터가 존재하지 않습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                    return;
                }

                var setup = _setupRepository.LoadSetup();
                // The report is ordered by stage, period start and review category; unlike the
                // screen, dong is not a sort key.
                var sortedReport = dataToPrint.OrderBy(x => x.StageId).ThenBy(x => x.PeriodStart).ThenBy(x => x.ReviewCategory).ToList();
                
                // For example, log and checklist both set gives Both, the log alone gives Log, and
                // neither set gives Checklist.
                string reportType = (IsLogChecked && IsChecklistChecked) ? "Both" : (IsLogChecked ? "Log" : "Checklist");
                string reportName = reportType == "Both" ? "단계별통합보고서" : (reportType == "Log" ? "단계별감리대장" : "단계별체크리스트");

                // 1. 전역 폰트 변수 선언
                string fontName = "굴림"; 

                // 2. 설정에서 선택한 폰트 가져오기
                if (setup != null)
                {
                    // The log font applies only to the log-only report; the combined and checklist
                    // reports use the checklist font.
                    fontName = reportType == "Log" ? setup.StepSupervisionLogFont : setup.StepChecklistFont;
                }

                // 3. 임시 파일 저장 및 실행
                string tempPath = Path.Combine(Path.GetTempPath(), $"{reportName}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                
                var document = new StepPdfDocument(
                    sortedReport, 
                    SelectedProject, 
                    reportType, 
                    ShowDocNum, 
                    ShowPageNum,          
                    ChiefSupervisor,      
                    SelectedDisciplineSupervisor,
                    fontName 
                );
                
                document.GeneratePdf(tempPath);

                var viewer = new StepReportViewerWindow(tempPath) { 
                    Owner = GetActiveWindow() 
                };
                viewer.ShowDialog();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"인쇄 오류: {ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }
        /// <summary>
        /// Renumbers every loaded row, whatever the dong filter shows. Each dong, stage and
        /// period-start group gets one shared sequence and number, written to the database row by
        /// row.
        /// </summary>
        private void OrganizeDocumentNumbers()
        {
            if (StepItems == null || !StepItems.Any()) return;

            if (!CustomMessageBox.Show("기존 순서를 유지하며 그룹별로 통합된 문서번호를 부여하시겠습니까?\n(동, 단계, 기간이 같으면 같은 번호가 부여됩니다.)", "문서번호 정리", CustomMessageBox.MessageBoxType.Confirm))
                return;

            try
            {
                var setup = _setupRepository.LoadSetup();
                string prefix = setup?.DocumentNumberPrefix ?? "DOC";

                // 같은 그룹끼리 묶어서(GroupBy) 순번을 매김
                var groups = StepItems.GroupBy(x => new { x.DongName, x.StageId, x.PeriodStart })
                                      .OrderBy(g => g.Key.DongName)
                                      .ThenBy(g => g.Key.StageId)
                                      .ThenBy(g => g.Key.PeriodStart)
                                      .ToList();

                for (int i = 0; i < groups.Count; i++)
                {
                    int seq = i + 1; // 그룹 순서
                    // The category comes from the group's first row only, and every row in the
                    // group takes the same number.
                    var firstItem = groups[i].First();
                    string category = firstItem.Category ?? "단계"; 
                    string docNo = $"{prefix}-{category}-{seq:D3}";

                    // 해당 그룹에 속한 모든 항목에 동일한 번호 부여
                    foreach (var item in groups[i])
                    {
                        // If an update throws, the rows already updated keep their new numbers,
                        // and the reload below is skipped.
                        _repo.UpdateDocumentOrder(item.CLStepId, docNo, seq);
                        item.DocumentSeq = seq;
                        item.DocumentNumber = docNo;
                    }
                }

                CustomMessageBox.Show("문서번호 정리가 완료되었습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                // The reload replaces the in-memory values just set and clears all selections.
                LoadStepItems();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show($"오류 발생: {ex.Message}", "에러", CustomMessageBox.MessageBoxType.Warning);
            }
        }
        private void CloseWindow()
        {
            // 윈도우를 닫을 때 View(MainWindow)에서 등록한 액션을 실행합니다.
            CloseAction?.Invoke();
        }

        /// <summary>
        /// Falls back to the main window when no window is active; if that is also null, the dialog
        /// opens without an owner.
        /// </summary>
        private Window? GetActiveWindow()
        {
            // 현재 활성화된(포커스가 있는) 창을 우선적으로 반환합니다.
            // 집계부에서 열린 창에서 '단계 선택'을 클릭할 때 부모를 집계부 창으로 잡게 해줍니다.
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) 
                   ?? Application.Current.MainWindow;
        }
    }
}
