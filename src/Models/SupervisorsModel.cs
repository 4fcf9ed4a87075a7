using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Chicklist.Models
{
    public partial class SupervisorsModel : ObservableObject
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }

        /// <summary>
        /// 감리원 성명 (필수 입력)
        /// </summary>
        [ObservableProperty]
        private string _supervisorName = "";

        /// <summary>
        /// 자격증 번호
        /// </summary>
        [ObservableProperty]
        private string _licenseNumber = "";

        /// <summary>
        /// 책임 정도/책임 여부
        /// </summary>
        [ObservableProperty]
        private string _responsiblePerson = "";

        /// <summary>
        /// 감리 시작일
        /// </summary>
        [ObservableProperty]
        private DateTime? _supervisionStartDate;

        /// <summary>
        /// 감리 종료일
        /// </summary>
        [ObservableProperty]
        private DateTime? _supervisionEndDate;

        // UI 표시용
        public string DurationDays
        {
            get
            {
                if (SupervisionStartDate.HasValue && SupervisionEndDate.HasValue)
                {
                    // 시작일과 종료일의 차이 계산 (+1일 포함)
                    var days = (SupervisionEndDate.Value - SupervisionStartDate.Value).TotalDays + 1;

                    // 종료일이 시작일보다 빠른 경우 등 예외 처리
                    if (days < 1) return "기간 오류";

                    // The count includes both end dates. For example, Jan 1 to Jan 10 gives 9 + 1
                    // = 10, shown as "10 일간". Time-of-day parts can make the value fractional, and
                    // N0 rounds it.
                    return $"{days:N0} 일간";
                }
                // This is blank unless both dates are set.
                return "";
            }
        }

        // WPF 데이터 그리드 바인딩 및 소프트 삭제를 위한 속성

        // 소프트 삭제 플래그
        [ObservableProperty] private bool _isDeleted;

        /// <summary>
        /// DurationDays is computed rather than stored, so it raises no change notice of its own.
        /// Without these two calls, a bound grid would keep showing the old duration after either
        /// date is edited.
        /// </summary>
        partial void OnSupervisionStartDateChanged(DateTime? oldValue, DateTime? newValue) => OnPropertyChanged(nameof(DurationDays));
        partial void OnSupervisionEndDateChanged(DateTime? oldValue, DateTime? newValue) => OnPropertyChanged(nameof(DurationDays));
    }
}
