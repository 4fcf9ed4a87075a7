using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Chicklist.Data; // DatabaseHelper가 있는 네임스페이스

namespace Chicklist.Models
{
    public partial class TradeItemModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        // DB와 연결하기 위해 시스템 전체에서 단 하나뿐인 DatabaseHelper 인스턴스를 가져옵니다. (싱글톤 패턴 활용)
        private readonly DatabaseHelper _dbHelper = DatabaseHelper.Instance;

        // int? (Nullable) 로 NULL을 안전하게 처리함
        public int? CLTradeId { get; set; }

        public int ProjectId { get; set; }
        public int ItemId { get; set; }
        /// <summary>
        /// This is an int flag rather than a bool, and 1 marks the row as deleted.
        /// </summary>
        public int IsDeleted { get; set; } // TradeItem 단위 실제 삭제(1)

        // ---- UI 선택 상태 ---- (UI - DB 단독으로 존재하는 컬럼, CRUD 해당 X)
        [ObservableProperty] private bool _isSelected;

        // ---- 점검 결과(NULL=미점검, 1=양호, 2=건의, 3=해당없음) ------------------
        // 프로퍼티 바로 위에 [NotifyPropertyChangedFor]를 직접 부착
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsCompliant))]
        [NotifyPropertyChangedFor(nameof(IsNonCompliant))]
        [NotifyPropertyChangedFor(nameof(IsNotApplicable))]
        private int? _resultStatus;

        /// <summary>
        /// When ResultStatus is null (not yet checked), all three flags are false. They refresh
        /// only through the notifications on _resultStatus.
        /// </summary>
        public bool IsCompliant => ResultStatus == 1;
        public bool IsNonCompliant => ResultStatus == 2;
        public bool IsNotApplicable => ResultStatus == 3;

        // ---------------------------------------------------------------------
        // 작업유형 (FK)
        [ObservableProperty] private string _workTypeName = null!;
        public int WorkTypeId { get; set; }          // FK 전달용
        /// <summary>
        /// Runs on every WorkTypeName change, including while rows are being filled, so each
        /// assignment costs one lookup. Setting WorkTypeId directly does not update the name, so
        /// the two can drift apart.
        /// </summary>
        partial void OnWorkTypeNameChanged(string value)
        {
            // 변경 즉시 FK 갱신
            WorkTypeId = _dbHelper.LoadWorkTypeIdByName(value);
        }

        // 공종 분류(FK)
        [ObservableProperty] private string _contentCategoryName = null!;
        public int ContentCategoryId { get; set; }   // FK 전달용
        partial void OnContentCategoryNameChanged(string value)
        {
            // 변경 즉시 FK 갱신
            ContentCategoryId = _dbHelper.LoadContentCategoryIdByName(value);
        }

        [ObservableProperty] private string _reviewDetail = null!;
        [ObservableProperty] private string _standardReference = null!;
        [ObservableProperty] private string _remark = null!;

        // 지도유형 (FK)
        [ObservableProperty] private string _supervisionTypeName = null!;
        public int SupervisionTypeId { get; set; }   // FK 전달용
        partial void OnSupervisionTypeNameChanged(string value)
        {
            SupervisionTypeId = _dbHelper.LoadSupervisionTypeIdByName(value);
        }

        // ---- FK 마스터 ------------------
        [ObservableProperty] private string _mainDisciplineName = null!;
        /// <summary>
        /// This is kept in step with MainDisciplineName only through the change handler below.
        /// </summary>
        public int MainDisciplineId { get; set; }    // 외부에서 읽어갈 수 있도록 공개
        partial void OnMainDisciplineNameChanged(string value)
        {
            MainDisciplineId = _dbHelper.LoadMainDisciplineIdByName(value);
        }

        // ---- 공종(중분류) & 세부분류(소분류) -----------------------------------
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisciplineDisplayGroup))]
        private string _disciplineName = null!;
        public int DisciplineId { get; set; }
        partial void OnDisciplineNameChanged(string value)
        {
            DisciplineId = _dbHelper.LoadDisciplineIdByName(value);
        }

        /// <summary>
        /// A change to either discipline name also raises DisciplineDisplayGroup. "A" with "B"
        /// shows "A &gt; B", and "A" with a blank sub shows "A". If DisciplineName is blank, it
        /// shows "미지정 공종" even when a sub name is set.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisciplineDisplayGroup))]
        private string _subDisciplineName = null!;
        public int SubDisciplineId { get; set; }
        partial void OnSubDisciplineNameChanged(string value)
        {
            // Blank or whitespace names skip the database lookup. The other name handlers in this
            // class query even for null or empty names.
            if (!string.IsNullOrWhiteSpace(value))
            {
                int subId = _dbHelper.LoadSubDisciplineIdByName(value);
                // A lookup result of zero or below is stored as 0, so SubDisciplineId is never
                // negative and 0 means no sub-discipline.
                SubDisciplineId = subId > 0 ? subId : 0;
            }
            else
            {
                SubDisciplineId = 0;
            }
        }

        // 공간/동/일자
        [ObservableProperty] private int _dongId;                // 1,2,3
        [ObservableProperty] private string _dongName = null!;
        [ObservableProperty] private string _issuedDate = null!;  // YYYY-MM-DD
        [ObservableProperty] private string _documentNumber = null!;
        [ObservableProperty] private int _documentSeq;      // INTEGER
        [ObservableProperty] private string _floorInfo = null!;  // 층
        [ObservableProperty] private string _location = null!;   // 세부장소
        [ObservableProperty] private string _category = null!;   // 구분

        // ---- 뷰어 표시용: "중분류 > 소분류" 그룹명 -------------------------------
        public string DisciplineDisplayGroup =>
            !string.IsNullOrWhiteSpace(DisciplineName) && !string.IsNullOrWhiteSpace(SubDisciplineName)
                ? $"{DisciplineName} > {SubDisciplineName}"
                : (!string.IsNullOrWhiteSpace(DisciplineName) ? DisciplineName : "미지정 공종");

        // ---- 관리 주체/합동 아이디 아이템 ----------
        [ObservableProperty] private string _contractorCheckDate = null!;   // YYYY-MM-DD
        [ObservableProperty] private string _supervisorCheckDate = null!;   // YYYY-MM-DD

        // Contractor, Supervisor Username 칸의 내부 데이터 처리
        [ObservableProperty] private string _contractorResponsiblePerson = null!;    // 작성자(Vendor)
        [ObservableProperty] private string _totalSupervisorName = null!;                // 총괄감리원
        [ObservableProperty] private string _managerName = null!;                        // 주건설사업관리기술인
        [ObservableProperty] private string _assistantName = null!;                      // 보조건설사업관리기술인

    }
}
