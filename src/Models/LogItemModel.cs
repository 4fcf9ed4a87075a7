/*
 * Bindable row for one supervision log entry, holding selection state, location, staff,
 * discipline, notes and document numbering. Each field becomes a generated notifying property, and
 * the static using lets types nested in SupervisionLogEditViewModel be named without
 * qualification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using static Chicklist.ViewModels.SupervisionLogEditViewModel;

namespace Chicklist.Models
{
    public partial class LogItemModel : ObservableObject
    {
        [ObservableProperty] private bool _isSelected;
        [ObservableProperty] private int _logId;
        [ObservableProperty] private string _issuedDate;
        [ObservableProperty] private int _dongId;
        [ObservableProperty] private string _buildingName;
        [ObservableProperty] private string _floorInfo;
        [ObservableProperty] private string _location;
        [ObservableProperty] private string _supervisorName;
        [ObservableProperty] private string _assistantName;
        [ObservableProperty] private string _disciplineName;
        [ObservableProperty] private string _subDisciplineName;
        [ObservableProperty] private string _weather;
        [ObservableProperty] private string _specialNote;
        [ObservableProperty] private string _issueAndAction;
        [ObservableProperty] private string _documentNumber;
        [ObservableProperty] private int _documentSeq;
        /// <summary>
        /// Both lists start empty rather than null. Replacing a list raises a notification, but
        /// adding or removing items does not, because List&lt;T&gt; reports no changes.
        /// </summary>
        [ObservableProperty] private List<LinkedTradeDto> _linkedTrades = new();
        [ObservableProperty] private List<UserTradeModel> _userCLTrades = new();
    }
}
