using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace Chicklist.Models
{
    /// <summary>
    /// 콤보박스에 표시될 그룹 단위의 모델 (여러 공종을 하나로 묶음)
    /// </summary>
    public partial class TradeGroupModel : ObservableObject
    {
        /// <summary>
        /// Only this flag raises change notifications. The plain properties below do not, and
        /// neither do DisciplineDisplayGroup or DisplayText, so changing the fields after binding
        /// leaves the combo box text unchanged.
        /// </summary>
        [ObservableProperty] private bool _isSelected;
        /// <summary>일자 (yyyy-MM-dd)</summary>
        public string IssuedDate { get; set; }

        /// <summary>공종 ID</summary>
        public int DisciplineId { get; set; }

        /// <summary>공종명 (상위)</summary>
        public string DisciplineName { get; set; }

        /// <summary>세부공종 ID</summary>
        public int SubDisciplineId { get; set; }

        /// <summary>세부공종명 (하위)</summary>
        public string SubDisciplineName { get; set; }

        /// <summary>문서번호</summary>
        public string DocumentNumber { get; set; }

        /// <summary>문서 순번</summary>
        public int DocumentSeq { get; set; }

        /// <summary>동 ID</summary>
        public int DongId { get; set; }

        /// <summary>부위 (동/지하주차장)</summary>
        public string DongName { get; set; }

        /// <summary>항목 갯수</summary>
        public int ItemCount { get; set; }

        // 이 그룹에 포함된 공종 ID 리스트
        public List<int> TradeIdList { get; set; } = new List<int>();

        /// <summary>
        /// UI 표시용 그룹명 (공종 > 세부공종)
        /// </summary>
        public string DisciplineDisplayGroup
        {
            // Whitespace-only names count as missing. A sub-discipline is never shown on its own:
            // without DisciplineName the result is "미지정 공종" even when SubDisciplineName is set.
            get
            {
                // 상위 공종과 세부 공종이 모두 있으면 계층 구조로 표시
                if (!string.IsNullOrWhiteSpace(DisciplineName) &&
                    !string.IsNullOrWhiteSpace(SubDisciplineName))
                {
                    return $"{DisciplineName} > {SubDisciplineName}";
                }
                // 상위 공종만 있거나 단일 컬럼인 경우
                else if (string.IsNullOrWhiteSpace(DisciplineName))
                    return "미지정 공종";
                else
                    return DisciplineName;
            }
        }

        // 콤보박스 표시용 포맷팅
        // "2025-01-15 | 101동 | 철근콘크리트 (5건)" 형태
        public string DisplayText => $"{IssuedDate} | {DongName} | {DisciplineDisplayGroup} ({ItemCount}건)";
    }
}
