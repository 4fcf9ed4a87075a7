/*
 * Builds a tickable list of trade checklist items that are not already in the caller's list,
 * filters it by work type, and returns the ticked items. The constructor wraps each master item,
 * drops those whose ItemId is in existingItemIds, and attaches a filter to the WPF collection view
 * over the result. A filter change refreshes the view. Select-all touches only visible rows, but
 * ConfirmSelection reads the whole collection, so ticked rows that are hidden are still returned.
 */
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace Chicklist.ViewModels
{
    public partial class CLTradeItemSelectViewModel : ObservableObject
    {
        public ICollectionView AvailableItemsView { get; }
        /// <summary>
        /// AvailableItemsView is built once from this collection, so assigning a new collection
        /// later leaves the view on the old one.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TradeMasterItemWrapper> _availableItems = new();

        /// <summary>
        /// The first entry turns filtering off, and FilterWorkType compares against these exact
        /// strings.
        /// </summary>
        public List<string> WorkTypeFilters { get; } = new() { "전체", "기본업무", "기본외업무" };

        [ObservableProperty]
        private string _selectedWorkTypeFilter = "전체";


        /// <summary>
        /// Stays empty until ConfirmSelection runs, which replaces it with a new list each time.
        /// </summary>
        public List<TradeMasterItemWrapper> SelectedResults { get; private set; } = new();

        /// <summary>
        /// Both ReviewCategory and CategoryName are copied from the master's CategoryName.
        /// </summary>
        public CLTradeItemSelectViewModel(IEnumerable<ChecklistItemTrade> allMasterItems, IEnumerable<int> existingItemIds)
        {
            // 기존 목록에 없는(Id가 다른) 항목만 필터링
            var availableList = allMasterItems
                .Where(m => !existingItemIds.Contains(m.ItemId))
                .Select(item => new TradeMasterItemWrapper
                {
                    ItemId = item.ItemId,
                    WorkTypeId = item.WorkType,
                    CategoryName = item.CategoryName,
                    ReviewCategory = item.CategoryName,
                    ReviewDetail = item.ReviewDetail,
                    IsSelected = false
                })
                .ToList();

            AvailableItems = new ObservableCollection<TradeMasterItemWrapper>(availableList);

            // WPF controls bound to AvailableItems use this default view, so its filter also
            // applies to the displayed list.
            AvailableItemsView = CollectionViewSource.GetDefaultView(AvailableItems);
            AvailableItemsView.Filter = FilterWorkType;
        }

        // 필터 적용 로직 (기본업무/기본외업무)
        private bool FilterWorkType(object obj)
        {
            if (obj is not TradeMasterItemWrapper item) return false;

            // "전체"면 모두 통과
            if (SelectedWorkTypeFilter == "전체") return true;

            // WorkTypeId에 따른 명칭 매핑 (1: 기본업무, 그 외: 기본외업무)
            string itemTypeName = (item.WorkTypeId == 1) ? "기본업무" : "기본외업무";

            // For example, WorkTypeId 1 passes only the first type filter, while 0 or 2 passes
            // only the second.
            return itemTypeName == SelectedWorkTypeFilter;
        }


        // 확인 버튼 클릭 시 선택된 항목만 추출하여 메인으로 반환
        public void ConfirmSelection()
        {
            SelectedResults = AvailableItems.Where(x => x.IsSelected).ToList();
        }

        // [전체 선택/해제 명령어]
        [RelayCommand]
        void ToggleSelectAll(bool isChecked)
        {
            // 현재 화면에 보이는 항목(AvailableItemsView)만 대상으로 선택/해제
            foreach (TradeMasterItemWrapper item in AvailableItemsView.Cast<TradeMasterItemWrapper>())
            {
                // SetProperty raises PropertyChanged only when the value actually changes.
                item.IsSelected = isChecked;
            }
        }

        /// <summary>
        /// The null check covers a filter change made before the constructor has assigned the view.
        /// </summary>
        partial void OnSelectedWorkTypeFilterChanged(string value)
        {
            // 필터가 바뀌면 화면(뷰)를 갱신하여 목록 재필터링
            AvailableItemsView?.Refresh();
        }
    }

    public partial class TradeMasterItemWrapper : ObservableObject
    {
        private bool _isSelected;
        public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

        public int ItemId { get; set; }
        public int WorkTypeId { get; set; }
        public string CategoryName { get; set; }
        public string ReviewCategory { get; set; }
        public string ReviewDetail { get; set; }
    }
}
