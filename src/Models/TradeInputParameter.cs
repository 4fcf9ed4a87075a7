using System;
using System.Collections.Generic;

namespace Chicklist.Models
{
    /// <summary>
    /// 공종 출력물 생성 시, ViewModel에서 View로 전달하는 데이터 파라미터
    /// </summary>
    public class TradeInputParameter
    {
        /// <summary>
        /// This is a plain holder with no validation. SelectedTrades and OriginalItem have no
        /// default and stay null unless the caller sets them.
        /// </summary>
        public ProjectModel Project { get; set; }
        public DateTime CheckDate { get; set; }
        public DongInfoModel SelectedBuilding { get; set; }
        public string SelectedFloor { get; set; }
        public string LocationDetail { get; set; }
        public string DocumentNumber { get; set; } // 문서번호 (입력값)
        public int DocumentSeq { get; set; }       // 순번 (계산된 값)

        // View(팝업)로 전달할 트리 데이터 (ViewModels.TradeTreeItem 사용)
        public List<ViewModels.TradeTreeItem> SelectedTrades { get; set; }

        // 수정할 초기값 (수정 창 열 때 기존 값 표시용)
        public TradeItemModel OriginalItem { get; set; }

        // 신규 등록인지, 수정인지 구분 (null이면 신규)
        public bool IsEditMode => OriginalItem != null;

        /// <summary>화면에 표시할 공종명</summary>
        public string SelectedDisciplineName { get; set; }

        public string SelectedSubDisciplineName { get; set; }

        /// <summary>
        /// 공종명과 세부공종명을 저장하는 리스트
        /// </summary>
        public List<string> SelectedDisciplineNames { get; set; } = new List<string>();
        /// <summary>
        /// These lists start empty so readers can iterate them without null checks. Nothing keeps
        /// them in step with the single-name properties above.
        /// </summary>
        public List<string> SelectedSubDisciplineNames { get; set; } = new List<string>();
    }
}
