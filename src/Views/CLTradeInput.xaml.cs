using System.Collections.Generic;
using System.Windows;
using Chicklist.Models;
using Chicklist.ViewModels;

namespace Chicklist
{
    public partial class CLTradeInput : Window
    {
        // 신규 입력: 공종 선택 창(TradeEntryWindow)에서 넘겨받은 조건으로 점검 항목 생성
        public CLTradeInput(TradeInputParameter parameter)
        {
            InitializeComponent();
            DataContext = new CLTradeInputViewModel(parameter);
        }

        // 수정: 목록 창(TradeChecklistWindow)에서 선택한 그룹의 기존 데이터
        public CLTradeInput(ProjectModel project, List<TradeItemModel> existingData)
        {
            InitializeComponent();
            DataContext = new CLTradeInputViewModel(project, existingData);
        }
    }
}
