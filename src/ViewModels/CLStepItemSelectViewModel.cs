using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Chicklist.Models;

namespace Chicklist.ViewModels
{
    public partial class CLStepItemSelectViewModel : ObservableObject
    {
        [ObservableProperty] private ObservableCollection<StepItem> _availableItems = new();

        // 중복된 항목·명 텍스트 표기를 차단하기 위한 그룹화 뷰 (항목·명 기준 1행 출력용)
        public ICollectionView AvailableItemsView { get; }

        // 콤보박스 드롭다운에 표시될 항목 선택용 업무 구분 리스트
        public List<string> WorkTypeFilters { get; } = new List<string> { "전체", "기본업무", "기본외업무" };

        // 사용자가 드롭다운에서 선택한 업무 구분 필터값 보관
        [ObservableProperty] private string _selectedWorkTypeFilter = "전체";

        // 전체 시스템 마스터 항목 중 아직 작업 양식지에 등록되지 않은 항목만 필터링하여 로딩합니다.
        public CLStepItemSelectViewModel(IEnumerable<ChecklistItemStep> allMasterItems, IEnumerable<int> existingItemIds)
        {
            // Only ids present in existingItemIds are dropped; masters that share an ItemId with
            // each other are all kept.
            var nonDuplicatedMasters = allMasterItems
                .Where(m => !existingItemIds.Contains(m.ItemId))
                .ToList();

            foreach (var master in nonDuplicatedMasters)
            {
                AvailableItems.Add(new StepItem
                {
                    ChecklistItemStepId = master.ItemId,
                    ReviewCategory = master.ReviewCategory,
                    ReviewDetail = master.ReviewDetail,
                    WorkTypeId = master.WorkType,
                    SupervisionTypeId = master.SupervisionType,
                    IsSelected = false
                });
            }

            // 초기 뷰 생성 및 업무 구분 필터링 적용
            AvailableItemsView = CollectionViewSource.GetDefaultView(AvailableItems);
            // The filter is set after the items are added, and it reads SelectedWorkTypeFilter on
            // every evaluation.
            AvailableItemsView.Filter = FilterWorkType;
        }

        // View(XAML) 코드비하인드 없이 필터 여부를 판단하는 전용 ViewModel 로직 (MVVM 순수성 보장)
        private bool FilterWorkType(object obj)
        {
            if (obj is not StepItem item) return false;
            if (SelectedWorkTypeFilter == "전체") return true;
            
            // Any WorkTypeId other than 1, including 0 or unknown values, is treated as "기본외업무",
            // so those items appear under that filter.
            string itemType = item.WorkTypeId == 1 ? "기본업무" : "기본외업무";
            return itemType == SelectedWorkTypeFilter;
        }

        // 업무 구분 필터값이 바뀌면 뷰를 다시 필터링합니다.
        partial void OnSelectedWorkTypeFilterChanged(string value)
        {
            // The view does not re-run its filter on its own when SelectedWorkTypeFilter changes,
            // so without this call the list would stay stale.
            AvailableItemsView.Refresh();
        }

        // 항목·명 그룹 일괄 선택 토글 제어 (CommunityToolkit.Mvvm RelayCommand)
        [RelayCommand]
        private void ToggleSelectAll(bool isChecked)
        {
            // 원본 목록(AvailableItems)이 아닌, 실제 필터가 적용된 뷰 목록(AvailableItemsView)을 순회하며 체크박스를 제어합니다.
            foreach (var viewItem in AvailableItemsView.Cast<StepItem>())
            {
                // Only items passing the current filter are changed; hidden items keep their
                // previous IsSelected value.
                viewItem.IsSelected = isChecked;
            }
        }
    }
}
