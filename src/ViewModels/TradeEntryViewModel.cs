/*
 * Drives the add/edit dialog for a project's trade inspection entries. The constructor loads the
 * project's buildings and a three-level trade tree from TradeRepository, and marks each node with
 * how many of its branches already have items. Picking a building rebuilds the floor list. Confirm
 * checks the building, the floor and at least one selected leaf, then works out discipline and
 * sub-discipline names and, if setup enables it, a document number. It then opens CLTradeInput as
 * a child dialog and closes this window only when that dialog returns true. TradeTreeItem pushes
 * selection down to its children and shows counts in its display name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Data;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class TradeEntryViewModel : ObservableObject
    {
        private readonly TradeRepository _repo;
        private readonly ProjectModel _project;
        /// <summary>
        /// Null in add mode. When set, it marks edit mode, is passed on to the input window, and is
        /// used to restore the stored floor.
        /// </summary>
        private readonly TradeItemModel? _originalItem;

        [ObservableProperty]
        private string _title = null!;

        [ObservableProperty]
        private DateTime _checkDate = DateTime.Now;

        [ObservableProperty]
        private ObservableCollection<DongInfoModel> _buildingList = null!;

        [ObservableProperty]
        private DongInfoModel? _selectedBuilding;

        [ObservableProperty]
        private string? _selectedFloor;

        /// <summary>
        /// Created eagerly so that OnSelectedBuildingChanged and GenerateFloors can clear it before
        /// any building is chosen.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<string> _floorList = new();

        [ObservableProperty]
        private string? _locationDetail;

        [ObservableProperty]
        private ObservableCollection<TradeTreeItem> _tradeTreeItems = null!;

        [ObservableProperty]
        private string? _disciplineName;

        /// <summary>
        /// 신규 추가용 생성자
        /// </summary>
        public TradeEntryViewModel(ProjectModel project)
        {
            _repo = new TradeRepository();
            _project = project;
            Title = "공종별 점검 항목 추가";
            // Runs before the edit constructor's body, so BuildingList and the tree already exist
            // when edit values are mapped.
            LoadInitialData();
        }

        /// <summary>
        /// 수정용 생성자
        /// </summary>
        public TradeEntryViewModel(ProjectModel project, TradeItemModel item) : this(project)
        {
            // Set before SelectedBuilding below, so the floor regeneration that the building
            // change triggers can already see the original item's floor.
            _originalItem = item;
            Title = "공종별 점검 항목 수정";
            
            // 기본 정보 매핑
            if (DateTime.TryParse(item.IssuedDate, out var date))
            {
                CheckDate = date;
            }
            LocationDetail = item.Location;
            DisciplineName = item.DisciplineName;

            // SelectedBuilding 매핑은 ItemsSource 바인딩 시점에 처리하거나 여기서 명시적으로 설정
            if (BuildingList != null && item.DongId > 0)
            {
                // This assignment fires OnSelectedBuildingChanged, which rebuilds FloorList. When
                // DongId is 0 or matches no building, SelectedBuilding stays null and the floor
                // list stays empty.
                SelectedBuilding = BuildingList.FirstOrDefault(d => d.DongId == item.DongId);
            }

            // Overrides whatever GenerateFloors picked with the stored value, even when that value
            // is not in FloorList.
            SelectedFloor = item.FloorInfo;
        }

        private void LoadInitialData()
        {
            BuildingList = new ObservableCollection<DongInfoModel>(_repo.GetDongsByProjectId(_project.ProjectId));

            // 1. 이미 등록된 공종 항목 조합 (DisciplineId, SubDisciplineId)
            var existingItems = _repo.GetTradeItemsByProjectId(_project.ProjectId)
                .Select(t => new { DisciplineId = t.DisciplineId, SubDisciplineId = t.SubDisciplineId })
                .Distinct()
                .ToList();

            // 2. 마스터 데이터 로드
            var tree = _repo.GetTradeTreeMastersWithCount(_project.ProjectId);
            
            // 3. 레벨 설정 및 카운트 적용
            foreach (var big in tree)
            {
                // Levels are 0 for top nodes, 1 for their children and 2 for grandchildren; the
                // tree has no deeper nesting.
                big.Level = 0;
                foreach (var mid in big.SubItems)
                {
                    mid.Level = 1;
                    if (mid.SubItems.Any())
                    {
                        foreach (var sub in mid.SubItems)
                        {
                            sub.Level = 2;
                            // 중분류(Sub)의 개수는 해당 ID가 존재하면 1
                            sub.Count = existingItems.Any(t => t.SubDisciplineId == sub.Id) ? 1 : 0;
                        }
                        // A level-1 node with children sums their flags. For example, three
                        // children of which two have items gives 2.
                        mid.UpdateParentCount();
                    }
                    else
                    {
                        // 중분류 바로 레벨(SubDisciplineId=0)인 경우 개수 합산
                        mid.Count = existingItems.Any(t => t.DisciplineId == mid.Id && t.SubDisciplineId == 0) ? 1 : 0;
                    }
                }
                // Top nodes sum their level-1 counts; a top node with no children keeps its
                // default count.
                big.UpdateParentCount();
            }

            TradeTreeItems = new ObservableCollection<TradeTreeItem>(tree);
        }

        /// <summary>
        /// Generated hook that runs after SelectedBuilding changes, including when it is set from
        /// the edit constructor.
        /// </summary>
        partial void OnSelectedBuildingChanged(DongInfoModel? value)
        {
            if (value == null)
            {
                FloorList.Clear();
                return;
            }

            // 상세 정보(지하층수, 지상층수) 로드를 위해 DB에서 다시 가져옴 (리스트 정보에 없는 경우 대비)
            var detail = _repo.GetDongDetail(value.DongId);
            // Uses the freshly loaded detail when the repository returns one, otherwise the list
            // entry's own floor counts.
            GenerateFloors(detail ?? value);
        }

        /// <summary>
        /// Example with BasementFloors 2 and GroundFloors 3: 공통, B2, B1, 기초, 1, 2, 3, R, PH. With
        /// GroundFloors 0, neither R nor PH is added.
        /// </summary>
        private void GenerateFloors(DongInfoModel building)
        {
            FloorList.Clear();
            
            // 1. 공통
            FloorList.Add("공통");

            // 2. 지하층 (B... 내림차순, 예: B3, B2, B1)
            if (building.BasementFloors > 0)
            {
                for (int i = building.BasementFloors; i >= 1; i--)
                {
                    FloorList.Add($"B{i}");
                }
            }

            // 3. 기초
            FloorList.Add("기초");

            // 4. 지상층 (1, 2, 3...)
            for (int i = 1; i <= building.GroundFloors; i++)
            {
                FloorList.Add(i.ToString());
            }

            // R, PH 추가 (지상 포함 건물의 경우)
            if (building.GroundFloors > 0)
            {
                FloorList.Add("R");
                FloorList.Add("PH");
            }

            // 기존 항목의 층이 리스트에 있으면 그 층을, 없으면 첫 번째 층을 선택
            if (_originalItem != null && FloorList.Contains(_originalItem.FloorInfo))
            {
                // Only in edit mode, and only when the stored floor exists in the new building's
                // list.
                SelectedFloor = _originalItem.FloorInfo;
            }
            else if (FloorList.Any())
            {
                // The list is never empty here because 공통 is always added, so in add mode the
                // first entry is selected.
                SelectedFloor = FloorList[0];
            }
        }

        [RelayCommand]
        private void Confirm(Window? window)
        {
            // The window comes in as the command parameter; without it there is nothing to own the
            // next dialog or to close.
            if (window == null) return;

            // 유효성 검사
            if (SelectedBuilding == null)
            {
                CustomMessageBox.Show("동을 선택해주세요.", "필수 입력 알림", CustomMessageBox.MessageBoxType.Warning);
                return;
            }
            if (string.IsNullOrWhiteSpace(SelectedFloor))
            {
                CustomMessageBox.Show("층을 선택해주세요.", "필수 입력 알림", CustomMessageBox.MessageBoxType.Warning);
                return;
            }

            // 선택된 체크리스트 항목 추출
            var selectedTrades = GetSelectedLeafItems(TradeTreeItems);
            if (!selectedTrades.Any())
            {
                CustomMessageBox.Show("추가할 공종 항목을 하나 이상 선택해주세요.", "선택 알림", CustomMessageBox.MessageBoxType.Warning);
                return;
            }

            // 최상위 공종 이름 목록으로 공종/세부공종 결정
            var topNames = TradeTreeItems.Select(x => x.Name).ToList();
            foreach (var trade in selectedTrades)
            {
                // A leaf under a top node is itself a discipline with an empty sub-discipline. A
                // deeper leaf takes its parent as the discipline. A top node with no children has
                // a null ParentName, so it falls to the else branch with a null discipline.
                if (topNames.Contains(trade.ParentName!))
                {
                    trade.FinalDiscipline = trade.Name;
                    trade.FinalSubDiscipline = "";
                }
                else
                {
                    trade.FinalDiscipline = trade.ParentName;
                    trade.FinalSubDiscipline = trade.Name;
                }
            }

            // 문서번호 채번 로직
            string documentNumber = "";
            // Stays 0, with an empty number, when there is no setup or numbering is off.
            int documentSeq = 0;

            var setupRepo = new Chicklist.Data.SetupRepository();
            var setup = setupRepo.LoadSetup();

            if (setup != null && setup.UseDocumentNumber == 1)
            {
                // The next sequence is one past the project's current maximum.
                documentSeq = _repo.GetMaxDocumentSeq(_project.ProjectId) + 1;
                
                string prefix = setup.DocumentNumberPrefix ?? "TRADE";
                // Only the first selected leaf's discipline goes into the number, even when
                // several disciplines are selected.
                string discName = selectedTrades.FirstOrDefault()?.FinalDiscipline ?? "공종";
                
                // 사용자의 Prefix와 순번을 조합하고 공종명을 매핑
                documentNumber = $"{prefix}-{discName}-{documentSeq:D3}";
            }

            var entryWin = new CLTradeInput(new TradeInputParameter
            {
                Project = _project,
                CheckDate = CheckDate,
                SelectedBuilding = SelectedBuilding,
                SelectedFloor = SelectedFloor,
                LocationDetail = LocationDetail,
                SelectedTrades = selectedTrades,
                OriginalItem = _originalItem,
                SelectedDisciplineNames = selectedTrades.Select(x => x.FinalDiscipline).Distinct().ToList(),
                SelectedSubDisciplineNames = selectedTrades.Select(x => x.FinalSubDiscipline).Distinct().ToList(),
                DocumentNumber = documentNumber,
                DocumentSeq = documentSeq
            })
            {
                // Makes the input window a child of this dialog.
                Owner = window
            };

            // 입력 창 열기, 완료되면 현재 창 닫기
            if (entryWin.ShowDialog() == true)
            {
                // Reports success to whoever opened this dialog before closing it.
                window.DialogResult = true;
                window.Close();
            }
        }

        /// <summary>
        /// Recursive. A node contributes its selected descendants if it has any; otherwise it
        /// contributes itself if selected. So a checked parent whose children were all unchecked
        /// afterwards is returned as a leaf.
        /// </summary>
        private List<TradeTreeItem> GetSelectedLeafItems(IEnumerable<TradeTreeItem> items, string? parentName = null)
        {
            var list = new List<TradeTreeItem>();
            if (items == null) return list;

            foreach (var item in items)
            {
                var subs = GetSelectedLeafItems(item.SubItems, item.Name);
                if (subs.Any())
                {
                    list.AddRange(subs);
                }
                else if (item.IsSelected)
                {
                    // Written onto the shared tree node, and read by Confirm to resolve discipline
                    // names.
                    item.ParentName = parentName; // 부모 이름 저장
                    list.Add(item);
                }
            }
            return list;
        }

        [RelayCommand]
        private void Cancel(Window? window)
        {
            // Closes without setting DialogResult, so the caller does not see success.
            window?.Close();
        }
    }

    public partial class TradeTreeItem : ObservableObject
    {
        /// <summary>
        /// Node of the selectable trade tree; Id is matched against discipline or sub-discipline
        /// ids depending on its level.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; } = null!;
        
        [ObservableProperty]
        private bool isSelected;

        public string? ParentName { get; set; }
        public int ParentId { get; set; }
        public string? FinalDiscipline { get; set; }
        public string? FinalSubDiscipline { get; set; }
        public ObservableCollection<TradeTreeItem> SubItems { get; set; } = new();

        [ObservableProperty]
        private int level;

        /// <summary>
        /// Setting a node selects or clears every descendant, because each child's own hook fires
        /// in turn. Changing a child never updates its parent.
        /// </summary>
        partial void OnIsSelectedChanged(bool value)
        {
            if (SubItems == null) return;
            foreach (var sub in SubItems)
            {
                sub.IsSelected = value;
            }
        }

        private int _count;
        public int Count
        {
            get => _count;
            set 
            { 
                // SetProperty returns true only when the value actually changes, so DisplayName is
                // re-announced only then.
                if (SetProperty(ref _count, value))
                {
                    OnPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <summary>
        /// Name A with Count 2 shows as A (2); a count of 0 shows the plain name.
        /// </summary>
        public string DisplayName => Count > 0 ? $"{Name} ({Count})" : Name;

        public void UpdateParentCount()
        {
            // Leaves keep their own count; only nodes with children are recomputed, and only one
            // level deep per call.
            if (SubItems != null && SubItems.Count > 0)
            {
                // 자식 요소의 개수를 합산하여 부모 업데이트
                Count = SubItems.Sum(x => x.Count);
            }
        }
    }
}
