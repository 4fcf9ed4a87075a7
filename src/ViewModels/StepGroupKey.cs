using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Chicklist.ViewModels
{
    // 동/단계/기간 기준 그룹 키 레코드
    public record StepGroupKey(string DongName, int StageId, string PeriodRange);
}
