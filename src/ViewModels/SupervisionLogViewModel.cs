/*
 * Shows one project's supervision logs as a list grouped by building (dong) and sorted by issue
 * date, and filtered by a building combo box. It also drives the add, edit, delete, renumber and
 * PDF print commands for those logs. Every change goes through TradeRepository and is followed by
 * LoadSupervisionLogs, which refills the same LogItems instance from the database.
 * LogItemsGroupedView wraps that instance, so the collection is cleared and refilled and never
 * reassigned. Commands act on the checked items, or else on the highlighted item.
 */
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuestPDF.Fluent;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Chicklist.ViewModels
{
    public partial class SupervisionLogViewModel : ObservableObject
    {
        private readonly ProjectModel _currentProject;
        /// <summary>
        /// Serves every log, trade, dong and supervisor query; _setupRepository is used only to
        /// read the PDF font setting.
        /// </summary>
        private readonly TradeRepository _repo; 
        private readonly SetupRepository _setupRepository;

        /// <summary>
        /// Default view taken once in the constructor over the LogItems instance that exists then;
        /// if LogItems were replaced, this view would keep showing the old collection.
        /// </summary>
        public ICollectionView? LogItemsGroupedView { get; private set; }

        // View에서 바인딩할 프로젝트 이름
        public string CurrentProjectName => _currentProject?.ProjectName ?? "프로젝트 정보 없음";

        // 데이터 컬렉션
        [ObservableProperty] private ObservableCollection<LogItemModel> _logItems = new();
        [ObservableProperty] private ObservableCollection<string> _weatherList = new();
        
        // 선택된 아이템
        [ObservableProperty] private LogItemModel? _selectedLogItem;

        // 필터링 해금용 공종(동) 라스트 목록 및 선택값
        [ObservableProperty] private ObservableCollection<string> _dongFilters = new();
        /// <summary>
        /// Holds the selected combo box entry: "전체보기" or one building name taken from the loaded
        /// logs.
        /// </summary>
        [ObservableProperty] private string? _selectedDongFilter;

        // 생성자
        public SupervisionLogViewModel(ProjectModel project)
        {
            _currentProject = project;
            _repo = new TradeRepository(null);
            _setupRepository = new SetupRepository(null);

            // The view is obtained before loading so the refresh at the end of LoadSupervisionLogs
            // has something to act on; the filter, grouping and sort are only attached afterwards
            // by ConfigureView.
            LogItemsGroupedView = CollectionViewSource.GetDefaultView(LogItems);

            LoadInitialData();
            ConfigureView();
        }

        // 그룹화 및 정렬 설정 (Dong 필터 추가)
        private void ConfigureView()
        {
            if (LogItemsGroupedView == null) return;

            LogItemsGroupedView.Filter = obj =>
            {
                // Items whose BuildingName is "미지정" never equal a filter entry, so they appear
                // only under "전체보기".
                if (obj is not LogItemModel item) return false;
                
                // 전체보기인 경우 통과
                if (string.IsNullOrEmpty(SelectedDongFilter) || SelectedDongFilter == "전체보기") 
                    return true;

                // 연결된 동(Dong) 이름과 일치하는지 검사
                return item.BuildingName == SelectedDongFilter;
            };

            LogItemsGroupedView.GroupDescriptions.Clear();
            LogItemsGroupedView.GroupDescriptions.Add(new PropertyGroupDescription("BuildingName"));

            LogItemsGroupedView.SortDescriptions.Clear();
            // IssuedDate is compared as a string, so this order is by date only when values are
            // zero-padded year-month-day text, such as the yyyy-MM-dd text AddLog sends.
            LogItemsGroupedView.SortDescriptions.Add(new SortDescription("IssuedDate", ListSortDirection.Ascending));
        }

        // 초기 데이터 로딩
        private void LoadInitialData()
        {
            LoadWeatherList();
            LoadSupervisionLogs();
        }

        private void LoadWeatherList()
        {
            try
            {
                // Errors are only reported; the list stays empty or partly filled and loading
                // continues.
                WeatherList.Clear();
                foreach (var w in _repo.GetWeatherList())
                {
                    WeatherList.Add(w);
                }
            }
            catch (Exception ex) { CustomMessageBox.Show("날씨 목록 로드 중 오류가 발생했습니다.\n" + ex.Message, "로드 오류"); }
        }

        private void LoadSupervisionLogs()
        {
            try
            {
                // Cleared in place rather than replaced so the bound view keeps tracking the same
                // collection.
                LogItems.Clear();
                var logs = _repo.GetSupervisionLogList(_currentProject.ProjectId);

                foreach (var item in logs)
                {
                    // Only the first linked trade decides the building; with no linked trades the
                    // id falls to 0 and the log is labelled "미지정".
                    int linkedDongId = _repo.GetLinkedTrades(item.LogId).FirstOrDefault()?.DongId ?? 0;
                    if (linkedDongId > 0)
                    {
                        string dName = _repo.GetDongNameById(linkedDongId);
                        if (!string.IsNullOrEmpty(dName))
                        {
                            item.BuildingName = dName;
                            item.DongId = linkedDongId;
                        }
                        else
                        {
                            // Example: linked dong 7 with an empty name gives "이름없음(ID:7)", and
                            // DongId is left unchanged; that label is still offered as a filter
                            // entry.
                            item.BuildingName = $"이름없음(ID:{linkedDongId})";
                        }
                    }
                    else { item.BuildingName = "미지정"; }

                    LogItems.Add(item);
                }

                // 로드된 일지 목록들에서 고유한 Dong 이름(BuildingName)만 추출하여 필터 ComboBox에 채움
                var uniqueDongNames = LogItems
                    .Select(x => x.BuildingName)
                    .Where(d => !string.IsNullOrWhiteSpace(d) && d != "미지정")
                    .Distinct()
                    .OrderBy(d => d)
                    .ToList();

                DongFilters.Clear();
                DongFilters.Add("전체보기");
                foreach (var d in uniqueDongNames) DongFilters.Add(d);
                
                // The changed hook runs only when the value actually differs, so on a reload where
                // "전체보기" is already selected it does not fire, and the explicit Refresh below
                // re-applies the filter and grouping.
                SelectedDongFilter = "전체보기"; // 기본값 셋업 시 Filter Predicate 트리거 발동
                
                // 데이터 갱신 후 뷰 새로고침
                LogItemsGroupedView?.Refresh();
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("감리일지 목록 로드 중 오류가 발생했습니다.\n" + ex.Message, "로드 오류");
            }
        }

        // --- Commands ---

        [RelayCommand]
        private void AddLog()
        {
            // Offers only trade groups not yet mapped to a log; there is no try/catch, so
            // repository errors propagate to the caller.
            var selectedWindow = new LogSourceSelectWindow(
                _repo.GetUnmappedTradeGroups(_currentProject.ProjectId),
                _currentProject.ProjectId
            );

            if (selectedWindow.ShowDialog() == true)
            {
                // 날짜를 String ISO 형식으로 넘김
                string isoSelectedDate = selectedWindow.SelectedDate.ToString("yyyy-MM-dd");
                // The list is reloaded only when the repository reports that the log and its
                // mappings were created.
                if (_repo.CreateLogWithMapping(_currentProject.ProjectId, isoSelectedDate, selectedWindow.SelectedGroups))
                {
                    LoadSupervisionLogs();
                }
            }
        }

        [RelayCommand]
        private void EditLog()
        {
            var targetsToEdit = GetSelectedTargets();
            if (!targetsToEdit.Any()) 
            {
                CustomMessageBox.Show("수정할 항목을 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }

            bool hasChanges = false;

            // Each target opens its own modal window in turn, so several checked logs are edited
            // one after another before a single reload.
            foreach (var target in targetsToEdit)
            {
                var editWin = new SupervisionLogEditWindow(
                    target, 
                    WeatherList, 
                    _currentProject.ProjectId, 
                    _currentProject.ProjectName)
                { Owner = GetActiveWindow() };
                editWin.ShowDialog();
                hasChanges = true; // 수정 창은 저장 후에도 닫히지 않아 DialogResult 가 없으므로, 닫힌 뒤 늘 DB에서 다시 읽는다
            }

            if (hasChanges)
            {
                LoadSupervisionLogs();
            }
        }

        [RelayCommand]
        private void DeleteLog()
        {
            var targetsToDelete = GetSelectedTargets();
            // Unlike EditLog, an empty selection returns silently.
            if (!targetsToDelete.Any()) return;

            if (!CustomMessageBox.Show($"{targetsToDelete.Count}건의 일지를 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm)) return;

            try 
            {
                bool success = true;
                // A failed delete does not stop the loop; the remaining logs are still attempted
                // and the failure is reported once at the end.
                foreach(var target in targetsToDelete)
                {
                    if (!_repo.DeleteSupervisionLog(target.LogId))
                    {
                        success = false;
                    }
                }

                // Reloads before showing the result so the list matches the database even after
                // partial failures.
                LoadSupervisionLogs(); // 목록 갱신
                
                if (success)
                    CustomMessageBox.Show("성공적으로 삭제되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
                else
                    CustomMessageBox.Show("일부 항목 삭제 중 오류가 발생했습니다.", "오류");
            }
            catch (Exception ex)
            {
                 CustomMessageBox.Show("삭제 중 오류 발생: " + ex.Message, "에러");
            }
        }

        [RelayCommand]
        private void PrintLog()
        {
            // Only checked items count here; the highlighted-item fallback of GetSelectedTargets
            // is not used for printing.
            var targetsToPrint = LogItems.Where(x => x.IsSelected)
                                         .OrderBy(x => x.IssuedDate)
                                         .ToList();

            var optionWin = new PrinterPreLogWindow { Owner = GetActiveWindow() };
            if (optionWin.ShowDialog() != true) return;

            List<LogItemModel> finalTargets;

            // Checked items override the dialog's all/period choice entirely, and the building
            // filter is ignored in every case because LogItems, not the view, is read.
            if (targetsToPrint.Any())
            {
                // 개별 클릭해 체크(IsSelected)된 항목이 존재하면, 그 목록을 최우선으로 인쇄!
                finalTargets = targetsToPrint;
            }
            else
            {
                // Both dialog bounds are inclusive and compared by date only; logs whose
                // IssuedDate does not parse are left out of a period print.
                if (optionWin.IsAllSelected)
                {
                    finalTargets = LogItems.OrderBy(x => x.IssuedDate).ToList();
                }
                else
                {
                    // 전체가 아닌 기간 선택이라면 날짜 필터링
                    finalTargets = LogItems
                        .Where(x => DateTime.TryParse(x.IssuedDate, out DateTime d) && 
                               d.Date >= optionWin.DateFrom.Date && d.Date <= optionWin.DateTo.Date)
                        .OrderBy(x => x.IssuedDate).ToList();
                }
            }

            if (!finalTargets.Any())
            {
                CustomMessageBox.Show("해당 조건에 맞는 인쇄 데이터가 존재하지 않습니다.", "인쇄 알림", CustomMessageBox.MessageBoxType.Info);
                return;
            }
            
            GenerateSupervisionLogPdf(finalTargets, optionWin.ShowDocNumber, optionWin.ShowPageNumber);
        }

        /// <summary>
        /// Fills in linked trades, user-entered items, building and supervisor names on the same
        /// LogItemModel instances shown in the list, then writes the PDF and opens it in a modal
        /// viewer.
        /// </summary>
        private void GenerateSupervisionLogPdf(List<LogItemModel> items, bool showDocNum, bool showPageNum)
        {
            try
            {
                foreach (var item in items)
                {
                    item.LinkedTrades = _repo.GetLinkedTrades(item.LogId);
                    item.UserCLTrades = _repo.GetUserTrades(item.LogId); // 양식 결과 파일 기록된 사용자 직접항목 로드
                    if (item.DongId > 0)
                    {
                        // A log with a DongId has its building name re-read here, replacing
                        // whatever the list showed.
                        item.BuildingName = _repo.GetDongNameById(item.DongId);
                    }
                    else if (string.IsNullOrEmpty(item.BuildingName))
                    {
                        item.BuildingName = "-";
                    }

                    // 딜리버블 조합 출력 보장 방어 로직
                    if (string.IsNullOrEmpty(item.SupervisorName) || item.SupervisorName == "정보 없음")
                    {
                        string hdSup = _repo.GetSupervisorName(_currentProject.ProjectId);
                        item.SupervisorName = !string.IsNullOrEmpty(hdSup) ? hdSup : "책임감리원";
                    }
                    if (string.IsNullOrEmpty(item.AssistantName) || item.AssistantName == "정보 없음")
                    {
                        var assis = _repo.GetDisciplineSupervisors(_currentProject.ProjectId);
                        // Several discipline supervisors are joined as "A, B"; with none the
                        // generic "감리원" is used.
                        item.AssistantName = (assis != null && assis.Any()) ? string.Join(", ", assis) : "감리원";
                    }
                }

                // 출력 폰트 적용 (감리일지 전용 폰트)
                string selectedFont = _setupRepository.LoadSetup()?.FontName_DailySupervisionLog ?? "Malgun Gothic";
                // The file goes to the temp folder with a timestamp to the second in its name.
                string filePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"감리일지_{DateTime.Now:yyyyMMdd_HHmmss}.pdf");
                
                var doc = new SupervisionLogPdfDocument(items, _currentProject, selectedFont, showDocNum, showPageNum);
                doc.GeneratePdf(filePath);

                var win = new StepReportViewerWindow(filePath) { Owner = GetActiveWindow() };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show("PDF 생성 중 오류 발생: " + ex.Message);
            }
        }

        [RelayCommand]
        private void OrganizeLogNumbers()
        {
            if (!CustomMessageBox.Show("모든 감리일지의 문서번호를 날짜순으로 다시 부여하시겠습니까?\n(기존 번호가 초기화됩니다.)", "문서번호 정리", CustomMessageBox.MessageBoxType.Confirm)) return;

            try
            {
                // Renumbering is done entirely by the repository; the list is reloaded only on
                // success.
                if (_repo.ReorganizeSupervisionLogNumbers(_currentProject.ProjectId))
                {
                    CustomMessageBox.Show("문서번호 정리가 완료되었습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                    LoadSupervisionLogs();
                }
                else
                {
                    CustomMessageBox.Show("문서번호 정리 중 오류가 발생했습니다.", "오류");
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("시스템 오류: " + ex.Message, "에러");
            }
        }
        
        // 현재 활성화된 창 찾기 헬퍼
        private Window? GetActiveWindow()
        {
            // Falls back to MainWindow when no window is active; the result can still be null,
            // which leaves dialogs without an owner.
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(x => x.IsActive) 
                   ?? Application.Current.MainWindow;
        }

        [RelayCommand]
        private void Close(Window? window)
        {
            // The window arrives as the command parameter; a null parameter does nothing.
            window?.Close();
        }

        private List<LogItemModel> GetSelectedTargets()
        {
            // Checked items win; the highlighted row is used only when nothing is checked, and an
            // empty list means neither exists.
            var checkedItems = LogItems.Where(x => x.IsSelected).ToList();
            if (!checkedItems.Any() && SelectedLogItem != null)
            {
                checkedItems.Add(SelectedLogItem);
            }
            return checkedItems;
        }

        // 동 필터 변경 시 뷰 새로고침
        partial void OnSelectedDongFilterChanged(string? value)
        {
            // Generated by the toolkit's ObservableProperty for SelectedDongFilter; refreshing
            // re-runs the filter predicate over every item.
            LogItemsGroupedView?.Refresh();
        }
    }
}
