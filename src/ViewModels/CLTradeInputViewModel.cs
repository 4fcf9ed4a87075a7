/*
 * Drives a WPF dialog for entering inspection checklist results for one building. It either builds
 * rows from repository checklist masters using a TradeInputParameter, or reloads previously saved
 * rows for a project. Header values such as dates, floor, location and people are edited once and
 * then copied onto every TradeItemModel row, either by change hooks or at save time. A work-type
 * filter on the default collection view narrows the grid, and is rebuilt whenever rows are added
 * or removed. Commands add master items, bulk-set judgments, delete rows and persist judged rows
 * through TradeRepository.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class CLTradeInputViewModel : ObservableObject
    {
        /// <summary>
        /// Single repository instance shared by every lookup, load, save and delete in this view
        /// model.
        /// </summary>
        private readonly TradeRepository _repo;

        [ObservableProperty] private TradeInputParameter _parameter;
        [ObservableProperty] private string _supervisionType;
        [ObservableProperty] private DateTime _issuedDate = DateTime.Now;
        [ObservableProperty] private string _dongName;
        [ObservableProperty] private string _documentNumber;
        [ObservableProperty] private string _floorInfo;
        [ObservableProperty] private string _location;
        [ObservableProperty] private string _selectedDisciplineName;
        [ObservableProperty] private string _subDisciplineName;
        [ObservableProperty] private ObservableCollection<TradeItemModel> _tradeItems;

        /// <summary>
        /// Filter choices: the '전체보기' entry followed by the distinct work type names of the current
        /// rows, sorted.
        /// </summary>
        [ObservableProperty] private ObservableCollection<string> _workTypeFilters = new();
        private string _selectedWorkTypeFilter;
        /// <summary>
        /// The filter runs only when SetProperty reports a real change, so assigning the value it
        /// already holds does not reapply it.
        /// </summary>
        public string SelectedWorkTypeFilter
        {
            get => _selectedWorkTypeFilter;
            set
            {
                if (SetProperty(ref _selectedWorkTypeFilter, value))
                {
                    ApplyWorkTypeFilter(value);
                }
            }
        }

        [ObservableProperty] private bool _isBasicChecked;
        [ObservableProperty] private bool _isNonBasicChecked;
        [ObservableProperty] private string _contractorName;
        [ObservableProperty] private string _supervisorName;
        [ObservableProperty] private DateTime _contractorCheckDate = DateTime.Now;
        [ObservableProperty] private DateTime _supervisorCheckDate = DateTime.Now;
        [ObservableProperty] private ObservableCollection<string> _managers = new();
        [ObservableProperty] private ObservableCollection<string> _assistants = new();
        [ObservableProperty] private string _selectedManager;
        [ObservableProperty] private string _selectedAssistant;

        /// <summary>
        /// Set only by DetermineDisciplineNames and copied into MainDisciplineName of generated
        /// rows; it stays null when rows are reloaded from existing data.
        /// </summary>
        private string _mainCategoryName;
        private int _projectId;
        private int _dongId;
        /// <summary>
        /// Zero means not yet resolved; InitializeData falls back to 1 when the repository returns
        /// 0 for the project.
        /// </summary>
        private int _supervisionTypeId = 0;
        private int _disciplineId = 0;

        /// <summary>
        /// New-entry path: the project and building ids come from the parameter (0 when missing),
        /// the people lists load first, and then the header values and rows are filled in.
        /// </summary>
        public CLTradeInputViewModel(TradeInputParameter parameter)
        {
            _tradeItems = new ObservableCollection<TradeItemModel>();
            _repo = new TradeRepository(null);
            this.Parameter = parameter;

            if (this.Parameter != null)
            {
                this._projectId = this.Parameter.Project?.ProjectId ?? 0;
                this._dongId = this.Parameter.SelectedBuilding?.DongId ?? 0;
            }

            LoadPersonComboBoxes(_projectId);
            InitializeData();
        }

        /// <summary>
        /// Edit path for saved rows. The first row supplies the shared header values (ids, names,
        /// dates, floor, location, document number). If project is null or the list is empty,
        /// nothing is loaded and the lists stay empty.
        /// </summary>
        public CLTradeInputViewModel(ProjectModel project, List<TradeItemModel> existingData)
        {
            _tradeItems = new ObservableCollection<TradeItemModel>();
            _repo = new TradeRepository(null);

            if (project != null && existingData != null && existingData.Any())
            {
                _projectId = project.ProjectId;
                var first = existingData.First();

                _supervisionTypeId = first.SupervisionTypeId;
                _disciplineId = first.DisciplineId;
                _dongId = first.DongId;

                this.DongName = string.IsNullOrEmpty(first.DongName) ? _repo.GetDongNameById(first.DongId) : first.DongName;

                // These assignments fire the change hooks, but TradeItems is still empty here, so
                // the stored per-row values are not overwritten.
                this.FloorInfo = first.FloorInfo;
                this.Location = first.Location;
                this.DocumentNumber = first.DocumentNumber;
                this.SelectedDisciplineName = first.DisciplineName;

                this.SupervisionType = _repo.GetSupervisionTypeName(first.SupervisionTypeId);

                // An unparsable IssuedDate keeps the current time that the field was initialized
                // with.
                if (DateTime.TryParse(first.IssuedDate, out var dtIssued)) this.IssuedDate = dtIssued;
                if (!string.IsNullOrEmpty(first.ContractorCheckDate) && DateTime.TryParse(first.ContractorCheckDate, out var dtCont))
                    this.ContractorCheckDate = dtCont;
                if (!string.IsNullOrEmpty(first.SupervisorCheckDate) && DateTime.TryParse(first.SupervisorCheckDate, out var dtSup))
                    this.SupervisorCheckDate = dtSup;

                try
                {
                    this.ContractorName = _repo.GetContractorResponsiblePerson(_projectId) ?? "";
                    this.SupervisorName = _repo.GetSupervisorName(_projectId) ?? "";
                }
                catch (Exception) { }

                string subName = "";
                // The sub-discipline name comes from the first row with a positive
                // SubDisciplineId. The repository name is preferred and the row's own name is the
                // fallback. Without such a row the name stays blank.
                var itemWithSub = existingData.FirstOrDefault(x => x.SubDisciplineId > 0);
                if (itemWithSub != null)
                {
                    string dbName = _repo.GetSubDisciplineNameById(itemWithSub.SubDisciplineId);
                    subName = string.IsNullOrEmpty(dbName) ? (itemWithSub.SubDisciplineName ?? "") : dbName;
                }
                this.SubDisciplineName = subName;

                foreach (var item in existingData)
                {
                    if (string.IsNullOrEmpty(item.DongName)) item.DongName = this.DongName;
                    // Rows without a sub-discipline get a blank name, even if they were saved with
                    // one.
                    if (item.SubDisciplineId <= 0) item.SubDisciplineName = "";
                    TradeItems.Add(item);
                }

                // Loading the combo boxes selects their first entries; the next two lines then
                // replace those with the saved manager and assistant names.
                LoadPersonComboBoxes(_projectId);
                this.SelectedManager = first.ManagerName;
                this.SelectedAssistant = first.AssistantName;
                InitializeFilters();
            }
        }

        /// <summary>
        /// Order matters: IssuedDate, floor and location are set before LoadOrGenerateTradeItems,
        /// which copies them into each new row. The discipline names must be known before the
        /// checklist masters can be looked up.
        /// </summary>
        private void InitializeData()
        {
            if (Parameter == null) return;

            IssuedDate = Parameter.CheckDate == default ? DateTime.Now : Parameter.CheckDate;
            DongName = Parameter.SelectedBuilding?.DongName;
            FloorInfo = Parameter.SelectedFloor;
            Location = Parameter.LocationDetail;
            DocumentNumber = Parameter.DocumentNumber;

            _supervisionTypeId = _repo.GetSupervisionTypeIdByProjectId(_projectId);
            if (_supervisionTypeId == 0) _supervisionTypeId = 1;

            try
            {
                string name = _repo.GetSupervisionTypeName(_supervisionTypeId);
                this.SupervisionType = !string.IsNullOrWhiteSpace(name) ? name : "일반감리";
                this.ContractorName = _repo.GetContractorResponsiblePerson(_projectId) ?? "";
                this.SupervisorName = _repo.GetSupervisorName(_projectId) ?? "";
            }
            catch (Exception) { }

            DetermineDisciplineNames();
            LoadOrGenerateTradeItems(_projectId, _dongId);
            InitializeFilters();
        }

        /// <summary>
        /// Rebuilds the filter list from the current rows and resets the selection to '전체보기'; if
        /// that entry was already selected, the setter sees no change and the view filter is left
        /// as it is.
        /// </summary>
        private void InitializeFilters()
        {
            if (TradeItems == null) return;

            var filters = new List<string> { "전체보기" };
            var distinctActivities = TradeItems.Select(x => x.WorkTypeName)
                                               .Where(n => !string.IsNullOrEmpty(n))
                                               .Distinct()
                                               .OrderBy(n => n);

            foreach (var name in distinctActivities) filters.Add(name);

            WorkTypeFilters = new ObservableCollection<string>(filters);
            SelectedWorkTypeFilter = "전체보기";
        }

        /// <summary>
        /// Sets the filter on WPF's shared default view of TradeItems, so any control bound to the
        /// collection shows only matching rows. A null filter shows every row.
        /// </summary>
        private void ApplyWorkTypeFilter(string value)
        {
            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(TradeItems);
            if (view == null) return;

            if (string.IsNullOrEmpty(value) || value == "전체보기") view.Filter = null;
            else view.Filter = (obj) => obj is TradeItemModel x && x.WorkTypeName == value;
        }

        #region 데이터 초기화 메서드
        /// <summary>
        /// Uses only the first selected trade. If its ParentName is a main category, the trade
        /// itself is the discipline and there is no sub-discipline. Otherwise its parent is the
        /// discipline and the trade is the sub-discipline. Repository failures are swallowed and
        /// leave earlier values.
        /// </summary>
        private void DetermineDisciplineNames()
        {
            if (Parameter?.SelectedTrades == null || !Parameter.SelectedTrades.Any()) return;
            var first = Parameter.SelectedTrades.First();
            try
            {
                var categories = _repo.GetMainCategoryNames();
                if (categories.Contains(first.ParentName))
                {
                    _mainCategoryName = first.ParentName;
                    this.SelectedDisciplineName = first.Name;
                    this.SubDisciplineName = "";
                    _disciplineId = _repo.GetDisciplineIdByName(first.Name);
                }
                else
                {
                    _mainCategoryName = "";
                    this.SelectedDisciplineName = first.ParentName;
                    this.SubDisciplineName = first.Name;
                    _disciplineId = _repo.GetDisciplineIdByName(first.ParentName);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Replaces every row with checklist masters for the resolved supervision type, discipline
        /// and optional sub-discipline.
        /// </summary>
        private void LoadOrGenerateTradeItems(int pId, int dId)
        {
            TradeItems.Clear();
            if (Parameter == null || !Parameter.SelectedTrades.Any()) return;

            string issued = IssuedDate.ToString("yyyy-MM-dd");
            int discId = _disciplineId > 0 ? _disciplineId : _repo.GetDisciplineIdByName(SelectedDisciplineName);
            // Prefers a selected trade with a positive Id whose name differs from the discipline,
            // which is a sub-discipline. For example, trades [{Id 12, Name "Y"}] under discipline
            // "X" give subId 12. A single trade named "X" gives subId null and the sub-discipline
            // name "일반".
            var selItem = Parameter.SelectedTrades.FirstOrDefault(t => t.Id > 0 && t.Name != SelectedDisciplineName)
                          ?? Parameter.SelectedTrades.First();

            int? subId = (selItem.Id > 0 && selItem.Name != SelectedDisciplineName) ? selItem.Id : (int?)null;

            var masters = _repo.GetChecklistItems(_supervisionTypeId, discId, subId);
            if (masters != null)
            {
                foreach (var master in masters)
                {
                    // Skips masters whose ItemId already exists, so a repeated ItemId produces a
                    // single row.
                    if (TradeItems.Any(x => x.ItemId == master.ItemId)) continue;
                    TradeItems.Add(new TradeItemModel
                    {
                        ProjectId = pId, DongId = dId, MainDisciplineName = _mainCategoryName,
                        SupervisionTypeId = _supervisionTypeId, DisciplineId = discId, 
                        SubDisciplineId = subId ?? 0, SubDisciplineName = (subId == null) ? "일반" : selItem.Name,
                        ItemId = master.ItemId, WorkTypeId = master.WorkTypeId, 
                        WorkTypeName = master.WorkTypeName, DongName = this.DongName, 
                        IssuedDate = issued, DisciplineName = this.SelectedDisciplineName,
                        ContentCategoryName = master.ContentCategoryName, 
                        ReviewDetail = master.ReviewDetail,
                        FloorInfo = this.FloorInfo, Location = this.Location
                    });
                }
            }
        }

        /// <summary>
        /// Project id 0 skips loading and leaves both lists unchanged. Each list is cleared and
        /// refilled, and the first entry is selected (null if the list is empty).
        /// </summary>
        private void LoadPersonComboBoxes(int pId)
        {
            if (pId == 0) return;
            try
            {
                Managers.Clear();
                foreach (var m in _repo.GetDisciplineManagers(pId)) Managers.Add(m);
                SelectedManager = Managers.FirstOrDefault();

                Assistants.Clear();
                foreach (var a in _repo.GetDisciplineSupervisors(pId)) Assistants.Add(a);
                SelectedAssistant = Assistants.FirstOrDefault();
            }
            catch (Exception) { }
        }
        #endregion

        #region 커맨드 메서드
        /// <summary>
        /// Persists only rows that have a judgment, then closes the owning window with DialogResult
        /// true if the repository reports success.
        /// </summary>
        [RelayCommand]
        private void Save(Window window)
        {
            if (TradeItems == null || TradeItems.Count == 0) return;

            // The number is generated before the prompt so the prompt can show it. It remains set
            // even if the save later stops or fails.
            if (string.IsNullOrWhiteSpace(DocumentNumber))
            {
                DocumentNumber = _repo.GenerateLogDocumentNumber(_projectId, "검측");
            }

            // The answer only chooses whether to also register in the supervision diary; declining
            // does not cancel the save.
            bool linkToDiary = CustomMessageBox.Show(
                $"검측 정보를 저장합니다.\n(문서번호: {DocumentNumber})\n" + "추가로 이 내용을 감리일지에도 등록하시겠습니까?",
                "감리일지 등록", CustomMessageBox.MessageBoxType.Confirm);

            try
            {
                // A ResultStatus of null or 0 counts as not judged; rows added through the select
                // window start at 0 and are left out until judged.
                var validItems = TradeItems.Where(x => x.ResultStatus != null && x.ResultStatus != 0).ToList();
                if (validItems.Count == 0)
                {
                    CustomMessageBox.Show("판정(합격/불합격 등)이 입력된 항목이 없습니다.", "알림", CustomMessageBox.MessageBoxType.Warning);
                    return;
                }

                // Sequence source: the parameter's DocumentSeq if positive, else the first row
                // with a positive one, else 0. For example, with no parameter and row sequences
                // [0, 7, 7], the first row is given 7.
                int currentDocSeq = 0;
                if (Parameter != null && Parameter.DocumentSeq > 0)
                {
                    currentDocSeq = Parameter.DocumentSeq;
                }
                else if (TradeItems.Any(x => x.DocumentSeq > 0))
                {
                    currentDocSeq = TradeItems.First(x => x.DocumentSeq > 0).DocumentSeq;
                }

                // Header values are written onto every judged row here, overwriting whatever each
                // row held, so the saved rows agree with the form.
                foreach (var item in validItems)
                {
                    item.DocumentNumber = this.DocumentNumber;
                    
                    if (item.DocumentSeq <= 0)
                    {
                        item.DocumentSeq = currentDocSeq;
                    }

                    item.FloorInfo = this.FloorInfo ?? "";
                    item.Location = this.Location ?? "";

                    item.IssuedDate = IssuedDate.ToString("yyyy-MM-dd");
                    item.ContractorCheckDate = this.ContractorCheckDate.ToString("yyyy-MM-dd");
                    item.SupervisorCheckDate = this.SupervisorCheckDate.ToString("yyyy-MM-dd");

                    item.ContractorResponsiblePerson = this.ContractorName ?? "";
                    item.TotalSupervisorName = this.SupervisorName ?? "";
                    item.ManagerName = this.SelectedManager ?? "";
                    item.AssistantName = this.SelectedAssistant ?? "";
                }

                bool success = _repo.SaveTradeWithLogTransaction(validItems, linkToDiary);

                if (success)
                {
                    CustomMessageBox.Show(linkToDiary ? "정상적으로 저장되었으며 감리일지에 등록되었습니다." : "정상적으로 저장되었습니다.", "완료", CustomMessageBox.MessageBoxType.Info);
                    if (window != null) { window.DialogResult = true; window.Close(); }
                }
                else
                {
                    CustomMessageBox.Show("데이터베이스 저장 중 오류가 발생했습니다.", "오류", CustomMessageBox.MessageBoxType.Warning);
                }
            }
            catch (Exception ex) { CustomMessageBox.Show($"시스템 오류: {ex.Message}", "에러", CustomMessageBox.MessageBoxType.Warning); }
        }

        /// <summary>
        /// Offers the master items for the current supervision type and discipline that are not yet
        /// in the grid, and appends the chosen ones as unjudged rows.
        /// </summary>
        [RelayCommand]
        private void OpenTradeItemSelectWindow()
        {
            try
            {
                // The discipline id is resolved lazily by name and cached in the field; it stops
                // with a message if that still yields no positive id.
                if (_disciplineId <= 0) _disciplineId = _repo.GetDisciplineIdByName(SelectedDisciplineName);
                if (_disciplineId <= 0)
                {
                    CustomMessageBox.Show($"[오류] 공종 ID를 확인할 수 없습니다. '{SelectedDisciplineName}'", "오류", CustomMessageBox.MessageBoxType.Warning);
                    return;
                }
                var existingIds = TradeItems.Select(x => x.ItemId).ToList();
                var masters = _repo.GetMasterItemsForSelect(_supervisionTypeId, _disciplineId);

                if (masters == null || !masters.Any())
                {
                    CustomMessageBox.Show("해당 조건에 맞는 마스터 데이터가 DB에 없습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                    return;
                }
                if (!masters.Where(m => !existingIds.Contains(m.ItemId)).ToList().Any())
                {
                    CustomMessageBox.Show("이미 모든 마스터 항목이 추가되어 있습니다.", "알림", CustomMessageBox.MessageBoxType.Info);
                    return;
                }

                var vm = new CLTradeItemSelectViewModel(masters, existingIds);
                var win = new CLTradeItemSelectWindow { DataContext = vm, Owner = Application.Current.MainWindow };

                if (win.ShowDialog() == true)
                {
                    // New rows copy the header values of the first existing row where present, and
                    // fall back to the view model's values only when the grid is empty or that
                    // row's value is null.
                    var first = TradeItems.FirstOrDefault();
                    foreach (var t in vm.SelectedResults)
                    {
                        TradeItems.Add(new TradeItemModel
                        {
                            ProjectId = _projectId,
                            DongId = first?.DongId ?? _dongId,
                            DongName = first?.DongName ?? DongName,
                            FloorInfo = first?.FloorInfo ?? FloorInfo,
                            Location = first?.Location ?? Location,
                            IssuedDate = first?.IssuedDate ?? IssuedDate.ToString("yyyy-MM-dd"),
                            DocumentNumber = first?.DocumentNumber ?? DocumentNumber,
                            SupervisionTypeId = _supervisionTypeId,
                            DisciplineId = _disciplineId,
                            DisciplineName = first?.DisciplineName ?? SelectedDisciplineName,
                            SubDisciplineId = first?.SubDisciplineId ?? 0,
                            SubDisciplineName = first?.SubDisciplineName ?? SubDisciplineName,
                            ItemId = t.ItemId,
                            WorkTypeId = t.WorkTypeId,
                            WorkTypeName = t.WorkTypeId == 1 ? "기본업무" : "기본외업무",
                            ContentCategoryName = t.CategoryName,
                            ReviewDetail = t.ReviewDetail,
                            ResultStatus = 0,
                            ContractorResponsiblePerson = this.ContractorName ?? "",
                            TotalSupervisorName = this.SupervisorName ?? "",
                            ManagerName = this.SelectedManager ?? "",
                            AssistantName = this.SelectedAssistant ?? "",
                            ContractorCheckDate = this.ContractorCheckDate.ToString("yyyy-MM-dd"),
                            SupervisorCheckDate = this.SupervisorCheckDate.ToString("yyyy-MM-dd")
                        });
                    }
                    // The filter list is rebuilt so work types from the new rows appear as
                    // choices.
                    InitializeFilters();
                }
            }
            catch (Exception ex) { CustomMessageBox.Show($"시스템 오류: {ex.Message}", "에러", CustomMessageBox.MessageBoxType.Warning); }
        }

        [RelayCommand]
        private void ApplyAll()
        {
            // 1. 팝업창 생성 및 부모(Owner)를 현재 활성 윈도우로 설정
            var popup = new CLTradeApplyAllWindow
            {
                DataContext = this,
                Owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
            };

            // 2. 창 표시
            popup.ShowDialog();
        }

        /// <summary>
        /// Command parameter such as "2" is parsed to status 2 and assigned to every row in a
        /// checked group. Rows with WorkTypeId 1 or the name "기본업무" form the basic group and all
        /// others the non-basic group; with neither box checked nothing changes.
        /// </summary>
        [RelayCommand]
        private void ApplyAllStatus(object parameter)
        {
            if (parameter == null || !int.TryParse(parameter.ToString(), out int status)) return;

            foreach (var item in TradeItems)
            {
                bool isBasic = (item.WorkTypeId == 1 || item.WorkTypeName == "기본업무");
                if ((IsBasicChecked && isBasic) || (IsNonBasicChecked && !isBasic))
                {
                    item.ResultStatus = status;
                }
            }
            // Refresh makes the default view re-evaluate its filter and redraw, so rows reflect
            // the new status.
            CollectionViewSource.GetDefaultView(TradeItems)?.Refresh();
        }

        [RelayCommand]
        private void Delete()
        {
            // A snapshot list is taken because removing from the ObservableCollection while
            // enumerating it directly would throw.
            var selectedItems = TradeItems.Where(x => x.IsSelected).ToList();
            if (!selectedItems.Any()) return;

            if (CustomMessageBox.Show($"{selectedItems.Count}개 항목을 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm))
            {
                foreach (var item in selectedItems)
                {
                    // Rows that already have a stored id are deleted in the repository at once,
                    // without waiting for Save. Unsaved rows are only removed from the list.
                    if (item.CLTradeId.HasValue && item.CLTradeId.Value > 0)
                    {
                        _repo.DeleteTradeItem(item.CLTradeId.Value);
                    }
                    TradeItems.Remove(item);
                }
                InitializeFilters();
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so a caller of ShowDialog gets no true result.
        /// </summary>
        [RelayCommand]
        private void Close(Window window)
        {
            window?.Close();
        }

        /// <summary>
        /// Change hook generated for IssuedDate: every existing row gets the new date in yyyy-MM-dd
        /// form. DongName and DocumentNumber have no such hook.
        /// </summary>
        partial void OnIssuedDateChanged(DateTime value)
        {
            if (TradeItems != null) foreach (var item in TradeItems) item.IssuedDate = value.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Pushes the edited floor text onto every existing row, including null.
        /// </summary>
        partial void OnFloorInfoChanged(string value)
        {
            if (TradeItems != null) foreach (var item in TradeItems) item.FloorInfo = value;
        }

        /// <summary>
        /// Pushes the edited location text onto every existing row, including null.
        /// </summary>
        partial void OnLocationChanged(string value)
        {
            if (TradeItems != null) foreach (var item in TradeItems) item.Location = value;
        }
        #endregion
    }
}
