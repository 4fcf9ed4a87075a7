/*
 * Backs a WPF screen that lists one project's trade checklist entries in three nested groups
 * (building, issue date, discipline) and lets the user add, edit, delete, renumber and print them.
 * RefreshData reloads the items from TradeRepository into TradeItems, rebuilds the building filter
 * list and clears the group selection. The UI binds to the filtered, grouped view over TradeItems.
 * Group toggles are kept in _selectedGroups and copied down to each leaf item's IsSelected; they
 * decide whether edit and delete can run and which items printing uses. Printing turns the chosen
 * items and option flags into QuestPDF files in the temp folder, which open in a viewer window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.IO;
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Document = QuestPDF.Fluent.Document;

namespace Chicklist.ViewModels
{
    /// <summary>
    /// 공종별 체크리스트 및 감리대장 통합 상세 보기 뷰모델
    /// </summary>
    public partial class TradeChecklistViewModel : ObservableObject
    {
        /// <summary>
        /// Project whose items are shown; its ProjectId is passed to every repository query here.
        /// </summary>
        private readonly ProjectModel _currentProject;
        private readonly TradeRepository _repo;
        /// <summary>
        /// Read for the report fonts and the document number prefix.
        /// </summary>
        private readonly SetupRepository _setupRepository;

        /// <summary>
        /// Falls back to a placeholder label when no project was given.
        /// </summary>
        public string CurrentProjectName => _currentProject?.ProjectName ?? "프로젝트 정보 없음";
        public ObservableCollection<TradeItemModel> TradeItems { get; } = new();

        /// <summary>
        /// Default collection view over TradeItems; ConfigureView gives it its filter, grouping and
        /// sorting once, and each Refresh re-runs them.
        /// </summary>
        public ICollectionView TradeItemsView { get; }

        /// <summary>
        /// Changing the selected row re-evaluates EditTradeItem's CanExecute, which itself checks
        /// _selectedGroups rather than this property.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(EditTradeItemCommand))]
        private TradeItemModel? _selectedTradeItem;

        /// <summary>
        /// With both report flags set, ExecuteActualPrint merges log and checklist into one PDF;
        /// with only one set, only that report is made; with neither set, nothing is generated.
        /// </summary>
        [ObservableProperty] private bool _isLogChecked;
        [ObservableProperty] private bool _isChecklistChecked;
        [ObservableProperty] private bool _showDocNum = true;
        [ObservableProperty] private bool _showPageNum = true;
        /// <summary>
        /// The print data is narrowed to DateFrom..DateTo only when this is set and both dates have
        /// values.
        /// </summary>
        [ObservableProperty] private bool _isPartialPeriod;
        [ObservableProperty] private string _supervisor = "미지정";
        [ObservableProperty] private bool _isAllPeriod = true;
        /// <summary>
        /// The default range starts one month before the moment the view model is created.
        /// </summary>
        [ObservableProperty] private DateTime? _dateFrom = DateTime.Now.AddMonths(-1);
        [ObservableProperty] private DateTime? _dateTo = DateTime.Now;
        [ObservableProperty] private bool _showAttachSum = true;
        [ObservableProperty] private bool _showAttachList = true;
        /// <summary>
        /// Rebuilt by RefreshData with the show-all entry first, followed by the building names.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _dongFilters = new();
        [ObservableProperty] private string _selectedDongFilter = "전체보기";

        /// <summary>
        /// Groups the user toggled, kept in toggle order: EditTradeItem uses the last one,
        /// DeleteTradeItem uses all of them. Cleared on every reload.
        /// </summary>
        private readonly List<CollectionViewGroup> _selectedGroups = new();

        public TradeChecklistViewModel(ProjectModel selectedProject)
        {
            _currentProject = selectedProject;
            _repo = new TradeRepository(null);
            _setupRepository = new SetupRepository(null);

            // The view must exist before ConfigureView, which returns early on null, and before
            // LoadInitialData fills the collection.
            TradeItemsView = CollectionViewSource.GetDefaultView(TradeItems);
            ConfigureView();
            LoadInitialData();
        }

        /// <summary>
        /// Re-runs the view filter so only the chosen building's items remain, then re-evaluates
        /// edit and delete availability.
        /// </summary>
        partial void OnSelectedDongFilterChanged(string value)
        {
            TradeItemsView?.Refresh();
            RefreshButtonStates();
        }

        private void LoadInitialData()
        {
            RefreshData();
            // Runs after RefreshData; the supervisor name falls back to the unassigned label when
            // the repository returns null.
            Supervisor = _repo.GetSupervisorName(_currentProject.ProjectId) ?? "미지정";
        }

        private void ConfigureView()
        {
            if (TradeItemsView == null) return;

            // 계층형 그룹핑 순서가 뒤죽박죽되지 않도록 명시적으로 계층을 지정
            // 1단계 그룹 : 동이름
            // 2단계 그룹 : 접수일자(yyyyMMdd 형태인 IssuedDate 속성을 바인딩)
            // 3단계 그룹 : 세부공종

            TradeItemsView.Filter = obj =>
            {
                // Objects that are not trade items are hidden.
                if (obj is not TradeItemModel item) return false;
                // An empty selection or the show-all entry keeps every item; any other value needs
                // an exact DongName match.
                if (string.IsNullOrEmpty(SelectedDongFilter) || SelectedDongFilter == "전체보기") return true;
                return item.DongName == SelectedDongFilter;
            };

            // Clearing first keeps exactly three group levels, in the stated order, if this is
            // ever run again.
            TradeItemsView.GroupDescriptions.Clear();
            TradeItemsView.SortDescriptions.Clear();

            // 계층 1 : 동이름 (아래 XAML GroupStyle에서 Name 바인딩됨)
            TradeItemsView.GroupDescriptions.Add(new PropertyGroupDescription("DongName"));
            // Each group level has a matching ascending sort. IssuedDate is compared as text,
            // which matches date order for yyyyMMdd values.
            TradeItemsView.SortDescriptions.Add(new SortDescription("DongName", ListSortDirection.Ascending));

            // 계층 2 : 접수일자
            TradeItemsView.GroupDescriptions.Add(new PropertyGroupDescription("IssuedDate"));
            TradeItemsView.SortDescriptions.Add(new SortDescription("IssuedDate", ListSortDirection.Ascending));
            // Sorts apply in the order they were added: DongName, then IssuedDate, then FloorInfo,
            // then DisciplineName.
            TradeItemsView.SortDescriptions.Add(new SortDescription("FloorInfo", ListSortDirection.Ascending));

            // 계층 3 : 세부공종명 (공종명을 Display로 사용)
            TradeItemsView.GroupDescriptions.Add(new PropertyGroupDescription("DisciplineDisplayGroup"));
            TradeItemsView.SortDescriptions.Add(new SortDescription("DisciplineName", ListSortDirection.Ascending));
        }
        private void RefreshData()
        {
            try
            {
                _selectedGroups.Clear();
                List<TradeItemModel> dbData = _repo.GetTradeItemsByProjectId(_currentProject.ProjectId);
                // The list is cleared only after the query returns. If the query throws, control
                // jumps to the catch and the current items stay on screen.
                TradeItems.Clear();

                foreach (var item in dbData)
                {
                    TradeItems.Add(item);
                }

                // Distinct, non-blank building names in sorted order; for example, items in B, A,
                // A and a blank give A, B.
                List<string> uniqueDongs = TradeItems
                    .Select(x => x.DongName)
                    .Where(f => !string.IsNullOrWhiteSpace(f))
                    .Distinct()
    .                OrderBy(f => f)
                    .ToList();

                DongFilters.Clear();
                DongFilters.Add("전체보기");
                foreach (var dong in uniqueDongs) DongFilters.Add(dong);
                // If the filter already held the show-all value, the generated setter raises no
                // change and OnSelectedDongFilterChanged does not run. That is why
                // RefreshButtonStates is called explicitly below.
                SelectedDongFilter = "전체보기";

                RefreshButtonStates();
            }
            catch (Exception ex)
            {
                // Load errors are shown to the user instead of propagating.
                CustomMessageBox.Show($"데이터를 불러오는 중 오류가 발생했습니다.\n{ex.Message}", "오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private void RefreshButtonStates()
        {
            EditTradeItemCommand.NotifyCanExecuteChanged();
            DeleteTradeItemCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Dialog owner: the currently active window, otherwise the application's main window.
        /// </summary>
        private Window? GetActiveWindow() => Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) ?? Application.Current.MainWindow;

        [RelayCommand]
        private void ToggleTradeGroupSelection(object parameter)
        {
            if (parameter is CollectionViewGroup group)
            {
                if (_selectedGroups.Contains(group)) _selectedGroups.Remove(group);
                else _selectedGroups.Add(group);

                bool isSelected = _selectedGroups.Contains(group);
                List<TradeItemModel> leafItems = new List<TradeItemModel>();
                CollectLeafItems(group, leafItems);
                foreach (var item in leafItems) item.IsSelected = isSelected;

                RefreshButtonStates();
            }
        }

        [RelayCommand]
        private void AddTradeItem()
        {
            TradeEntryWindow entryWin = new TradeEntryWindow(_currentProject) { Owner = GetActiveWindow() };
            // The list reloads only when the dialog returns true.
            if (entryWin.ShowDialog() == true) RefreshData();
        }

        [RelayCommand(CanExecute = nameof(HasSelectedGroups))]
        private void EditTradeItem()
        {
            // Only one group is edited: the one toggled most recently.
            CollectionViewGroup? lastGroup = _selectedGroups.LastOrDefault();
            if (lastGroup == null) return;

            // The first leaf supplies the key (issue date, building id, discipline) used to fetch
            // all stored rows of the group.
            TradeItemModel? firstLeaf = GetFirstLeafItem(lastGroup);
            if (firstLeaf == null) return;

            List<TradeItemModel>? existingData = _repo.GetExistingTradeData(
               _currentProject.ProjectId,
               firstLeaf.IssuedDate,
               firstLeaf.DongId,
               firstLeaf.DisciplineName);

            // A null or empty result leaves nothing to edit.
            if (existingData == null || !existingData.Any())
            {
                CustomMessageBox.Show("해당 그룹의 상세 데이터를 불러올 수 없습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            CLTradeInput editWin = new CLTradeInput(_currentProject, existingData) { Owner = GetActiveWindow() };
            if (editWin.ShowDialog() == true) RefreshData();
        }

        [RelayCommand(CanExecute = nameof(HasSelectedGroups))]
        private void DeleteTradeItem()
        {
            // One confirmation covers all selected groups; the count shown is the number of
            // toggled groups.
            if (!CustomMessageBox.Show($"선택한 {_selectedGroups.Count}개 그룹의 모든 데이터를 삭제하시겠습니까?\n이 작업은 되돌릴 수 없습니다.", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm)) return;

            try
            {
                bool processed = false;
                foreach (var group in _selectedGroups)
                {
                    var leafItems = new List<TradeItemModel>();
                    CollectLeafItems(group, leafItems);
                    foreach (var item in leafItems)
                    {
                        // Items without a stored id are skipped.
                        if (item.CLTradeId.HasValue)
                        {
                            _repo.DeleteTradeItem(item.CLTradeId.Value);
                            processed = true;
                        }
                    }
                }
                // The reload and success message happen only if at least one row was deleted.
                if (processed)
                {
                    RefreshData();
                    CustomMessageBox.Show("데이터가 성공적으로 삭제되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
                }
            }
            catch (Exception ex) { CustomMessageBox.Show("삭제 중 오류 발생: " + ex.Message, "오류", CustomMessageBox.MessageBoxType.Warning); }
        }

        [RelayCommand]
        private void PrintTrade()
        {
            // With items selected, only those items are printed as a checklist, using options from
            // the checklist option window. Otherwise the general option window binds to this view
            // model, sets the flags directly, and all items are printed, subject to the period
            // filter.
            List<TradeItemModel> selectedData = TradeItems.Where(x => x.IsSelected).ToList();
            if (selectedData.Count > 0)
            {
                var optWin = new TradeChecklistPrintOptionWindow { Owner = GetActiveWindow() };
                if (optWin.ShowDialog() == true)
                {
                    var opts = optWin.ResultOptions;
                    // Printing selected items always produces the checklist alone.
                    IsChecklistChecked = true;
                    IsLogChecked = false;
                    ShowDocNum = opts.ShowDocNum;
                    ShowPageNum = opts.ShowPageNum;
                    ShowAttachSum = opts.ShowAttachSum;
                    ShowAttachList = opts.ShowAttachList;
                    ExecuteActualPrint(selectedData);
                }
            }
            else
            {
                TradePrintOptionWindow optWindow = new TradePrintOptionWindow { DataContext = this, Owner = GetActiveWindow() };
                if (optWindow.ShowDialog() == true) ExecuteActualPrint();
            }
        }

        /// <summary>
        /// When specificData is given, the period filter is skipped.
        /// </summary>
        private void ExecuteActualPrint(List<TradeItemModel>? specificData = null)
        {
            try
            {
                // 라이선스 설정 보강
                QuestPDF.Settings.License = LicenseType.Community;
                // QuestPDF needs its license type set before it generates a document.
                List<TradeItemModel> printData;
                if (specificData != null) printData = specificData;
                else
                {
                    var query = TradeItems.AsEnumerable();
                    if (IsPartialPeriod && DateFrom.HasValue && DateTo.HasValue)
                    {
                        // Items whose IssuedDate DateTime.TryParse cannot read are dropped. Only
                        // the date parts are compared, so both ends of the range are included.
                        query = query.Where(x => DateTime.TryParse(x.IssuedDate, out DateTime d) && d.Date >= DateFrom.Value.Date && d.Date <= DateTo.Value.Date);
                    }
                    printData = query.ToList();
                }
                if (!printData.Any()) { CustomMessageBox.Show("인쇄할 데이터가 존재하지 않습니다.", "알림", CustomMessageBox.MessageBoxType.Info); return; }

                var setup = _setupRepository.LoadSetup();
                // Each report type has its own font; Malgun Gothic is used when the setup record
                // or its value is missing.
                string logFont = setup?.TradeSupervisionLogFont ?? "Malgun Gothic";
                string chkFont = setup?.TradeChecklistFont ?? "Malgun Gothic";

                if (IsLogChecked && IsChecklistChecked)
                {
                    string tempPath = Path.Combine(Path.GetTempPath(), $"공종별감리통합보고서_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                    // Both reports are composed into one container so they come out as a single
                    // PDF, with the log pages first.
                    var mergedDoc = Document.Create(container =>
                    {
                        var logPage = new TradePdfDocument(printData, _currentProject, "Log", ShowDocNum, ShowPageNum, ShowAttachSum, ShowAttachList, Supervisor, logFont);
                        logPage.Compose(container);
                        var chkPage = new TradePdfDocument(printData, _currentProject, "Checklist", ShowDocNum, ShowPageNum, ShowAttachSum, ShowAttachList, Supervisor, chkFont);
                        chkPage.Compose(container);
                    });
                    mergedDoc.GeneratePdf(tempPath);
                    new StepReportViewerWindow(tempPath) { Owner = GetActiveWindow() }.ShowDialog();
                }
                else if (IsLogChecked) GeneratePdfProcess(printData, "Log", "공종별감리대장", logFont);
                else if (IsChecklistChecked) GeneratePdfProcess(printData, "Checklist", "공종별체크리스트", chkFont);
            }
            catch (Exception ex) { CustomMessageBox.Show("인쇄 준비 중 오류가 발생했습니다.\n" + ex.Message, "오류", CustomMessageBox.MessageBoxType.Warning); }
        }

        /// <summary>
        /// Writes one report to a temp file named with the prefix and a timestamp to the second,
        /// then shows it modally. Any error is reported with the prefix.
        /// </summary>
        private void GeneratePdfProcess(List<TradeItemModel> data, string reportType, string filePrefix, string fontName)
        {
            try
            {
                string tempPath = Path.Combine(Path.GetTempPath(), $"{filePrefix}_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                IDocument pdfDoc = new TradePdfDocument(data, _currentProject, reportType, ShowDocNum, ShowPageNum, ShowAttachSum, ShowAttachList, Supervisor, fontName);
                pdfDoc.GeneratePdf(tempPath);
                new StepReportViewerWindow(tempPath) { Owner = GetActiveWindow() }.ShowDialog();
            }
            catch (Exception ex) { CustomMessageBox.Show($"{filePrefix} PDF 생성 오류:\n" + ex.Message, "오류", CustomMessageBox.MessageBoxType.Warning); }
        }

        [RelayCommand]
        private void OrganizeDocumentNumbers()
        {
            // An empty list has nothing to renumber.
            if (TradeItems == null || !TradeItems.Any()) return;
            if (!CustomMessageBox.Show("기존 순서를 유지하며 [동/날짜/세부공종]별로 문서번호를 재부여하시겠습니까?", "문서번호 정리", CustomMessageBox.MessageBoxType.Confirm)) return;

            try
            {
                var setup = _setupRepository.LoadSetup();
                string prefix = setup?.DocumentNumberPrefix ?? "문서번호접두어";
                // One number per distinct (building, date, discipline) combination, ordered by
                // those keys and counted from 1.
                var groupedItems = TradeItems.GroupBy(x => new { x.DongName, x.IssuedDate, x.DisciplineName })
                                             .OrderBy(g => g.Key.DongName).ThenBy(g => g.Key.IssuedDate).ThenBy(g => g.Key.DisciplineName).ToList();

                for (int i = 0; i < groupedItems.Count; i++)
                {
                    int seq = i + 1;
                    string cat = groupedItems[i].First().Category ?? "공종";
                    // For example, with prefix P and category C, the third group gets P-C-003. D3
                    // pads to three digits, and sequences of 1000 or more keep their full width.
                    // The category comes from the group's first item, with a placeholder when it
                    // is null.
                    string newNum = $"{prefix}-{cat}-{seq:D3}";
                    foreach (var item in groupedItems[i])
                    {
                        // Every row in the group is stored with the same number and sequence, and
                        // the in-memory item is updated to match.
                        _repo.UpdateTradeDocumentOrder(item.CLTradeId.GetValueOrDefault(), newNum, seq);
                        item.DocumentSeq = seq;
                        item.DocumentNumber = newNum;
                    }
                }
                // The reload afterwards rebuilds the list from the stored values.
                CustomMessageBox.Show("문서번호 정리가 완료되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info); RefreshData();
            }
            catch (Exception ex) { CustomMessageBox.Show("정리 중 오류 발생: " + ex.Message, "에러", CustomMessageBox.MessageBoxType.Warning); }
        }

        [RelayCommand]
        private void Close(Window? window) { window?.Close(); }

        #region Helpers
        /// <summary>
        /// CanExecute for both edit and delete.
        /// </summary>
        private bool HasSelectedGroups() => _selectedGroups.Count > 0;

        /// <summary>
        /// Depth-first: returns the first item it meets, or descends into the first nested group it
        /// meets and returns that group's result.
        /// </summary>
        private TradeItemModel? GetFirstLeafItem(CollectionViewGroup group)
        {
            foreach (var item in group.Items)
            {
                if (item is TradeItemModel leaf) return leaf;
                if (item is CollectionViewGroup childGroup)
                {
                    return GetFirstLeafItem(childGroup);
                }
            }
            return null;
        }

        /// <summary>
        /// Appends every item under the group, at any depth, in the view's order.
        /// </summary>
        private void CollectLeafItems(CollectionViewGroup group, List<TradeItemModel> result)
        {
            foreach (var item in group.Items)
            {
                if (item is TradeItemModel leaf) result.Add(leaf);
                else if (item is CollectionViewGroup childGroup) CollectLeafItems(childGroup, result);
            }
        }
        #endregion
    }
}
