using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System;
using Chicklist.Data;

namespace Chicklist.Models
{
    public partial class StepItemModel : ObservableObject
    {
        // 체크 항목 ID
        public int ItemId { get; set; }=0;

        //체크리스트 진행사항  ID
        public int ChecklistItemStepId { get; set; } = 0;

        [ObservableProperty]
        private bool _isSelected;  // 사용자가 체크한 상태

        [ObservableProperty]
        private string _reviewDetail; // 검토 세부사항

        [ObservableProperty]
        private string _reviewCategory;  //검토 분류

        [ObservableProperty]
        private string _stageName;  // 공정
        /// <summary>
        /// The toolkit generator calls this after StageName changes, so StageNameId is re-read from
        /// the database on every assignment, and an id set before the name is overwritten.
        /// </summary>
        partial void OnStageNameChanged(string value)
        {
            StageNameId = DatabaseHelper.Instance.LoadStageNameIdByName(value);
        }

        [ObservableProperty]
        private string _supervisionTypeName;  // 구분
        /// <summary>
        /// Same rule as StageName: each new name replaces SupervisionTypeId with the database
        /// lookup result.
        /// </summary>
        partial void OnSupervisionTypeNameChanged(string value)
        {
            SupervisionTypeId = DatabaseHelper.Instance.LoadSupervisionTypeIdByName(value);
        }
        [ObservableProperty]
        private string _workTypeName;  // 작업구분
        partial void OnWorkTypeNameChanged(string value)
        {
            WorkTypeId = DatabaseHelper.Instance.LoadWorkTypeIdByName(value);
        }

        [ObservableProperty]
        private int _stageNameId;               // 공정 ID

        [ObservableProperty]
        private int _supervisionTypeId;               // 구분 ID

        [ObservableProperty]
        private int _workTypeId;               // 작업 구분 ID

        [ObservableProperty]
        private int _isCompliant;                 // 적합 항목 체크 여부
        /// <summary>
        /// Plain property, so marking an item deleted raises no PropertyChanged, unlike the
        /// observable fields.
        /// </summary>
        public int IsDeleted { get; set; } = 0; // 항목 삭제 여부 1: 삭제

        [ObservableProperty]
        private string _actionRequired;           // 조치 요청 사항

        [ObservableProperty]
        private DateTime? _issuedDate;                // 발행일

        [ObservableProperty]
        private DateTime? _periodStart;               // 기한 시작

        [ObservableProperty]
        private DateTime? _periodEnd;                    // 기한 만료일
    }
}
