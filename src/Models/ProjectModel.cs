/*
 * Holds one construction project's fields as observable properties generated by the MVVM toolkit,
 * so bound views refresh when a value changes. Setting either contract-period date recounts the
 * contract days, and a change in that count in turn rewrites a display string, giving the chain
 * start or end date, then ContractPeriodDays, then ContractPeriodDaysFormatted.
 */
namespace Chicklist.Models
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using System;
    using System.Collections.ObjectModel;

    public partial class ProjectModel : ObservableObject
    {
        // 기본 키
        public int ProjectId { get; set; }

        [ObservableProperty] private string _projectName;
        [ObservableProperty] private string _permitNumber;
        [ObservableProperty] private string _location;
        [ObservableProperty] private string _architecturalOwner;
        [ObservableProperty] private string _architect;
        [ObservableProperty] private string _projectScale; // 예: '지상%d층 지하%d층'

        [ObservableProperty] private string _totalArea; // 연면적
        [ObservableProperty] private string _floors;    // 층수
        [ObservableProperty] private string _mainPurpose;
        [ObservableProperty] private int _supervisionTypeId;
        [ObservableProperty] private string _mainStructure;

        [ObservableProperty] private DateTime? _permitDate;
        [ObservableProperty] private DateTime? _startDate;
        [ObservableProperty] private DateTime? _plannedCompletionDate;

        [ObservableProperty] private DateTime? _contractPeriodStart;
        [ObservableProperty] private DateTime? _contractPeriodEnd;
        [ObservableProperty] private int _contractPeriodDays;
        /// <summary>
        /// Starts empty rather than null, so a bound label has text before any date is set.
        /// </summary>
        [ObservableProperty] private string _contractPeriodDaysFormatted = string.Empty;

        [ObservableProperty] private int _isDeleted;
        [ObservableProperty] private string _createdDate;
        [ObservableProperty] private string _modifiedDate;

        [ObservableProperty] private int _dongCount;    // 동 개수    
        [ObservableProperty] private string _status;       // 진행 상태

        // 동 리스트
        public ObservableCollection<DongInfoModel> Dongs { get; set; } = new();

        /// <summary>
        /// Counts both end dates inclusively and uses only the date part, so the same start and end
        /// gives 1 and a ten-day span gives 10. If either date is missing the count is 0, and an
        /// end before the start gives 0 or a negative number.
        /// </summary>
        private void CalculateContractPeriodDays()
        {
            if (ContractPeriodStart.HasValue && ContractPeriodEnd.HasValue)
                ContractPeriodDays = (ContractPeriodEnd.Value.Date - ContractPeriodStart.Value.Date).Days + 1;
            else
                ContractPeriodDays = 0;
        }

        // ====== 계산 속성 ======
        partial void OnContractPeriodStartChanged(DateTime? oldValue, DateTime? newValue)
        {
            CalculateContractPeriodDays();
        }

        partial void OnContractPeriodEndChanged(DateTime? oldValue, DateTime? newValue)
        {
            CalculateContractPeriodDays();
        }

        // 계산 결과
        // 계산된 결과가 바뀌면 컨트롤에 바인딩 할 표시용 속성 
        partial void OnContractPeriodDaysChanged(int oldValue, int newValue)
        {
            // Only positive counts are shown, so 10 becomes "10 일간" while zero or negative counts
            // clear the text. The generated setter runs this hook only when the count actually
            // differs, so a date change that keeps the count leaves the text untouched.
            if (newValue > 0)
                ContractPeriodDaysFormatted = $"{newValue} 일간";
            else
                ContractPeriodDaysFormatted = string.Empty;
        }
    }
}
