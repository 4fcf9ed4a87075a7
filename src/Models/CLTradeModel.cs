/*
 * Holds one record as bindable values. Each private field marked ObservableProperty gets a public
 * property from the CommunityToolkit.Mvvm source generator. That property raises PropertyChanged
 * through the ObservableObject base only when the new value differs from the stored one, so bound
 * views refresh without hand-written setters.
 */
namespace Chicklist.Models
{
    public partial class CLTradeModel : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _cLTradeId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _projectId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _dongId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _supervisionTypeId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _workTypeId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _disciplineId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _subDisciplineId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _checklistItemTradeId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _documentNumber;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _documentSeq;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _issuedDate;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _floorInfo;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _location;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _standardReference;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _category;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _contractorInspectionDate;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _supervisorInspectionDate;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _isCompliant;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _remark;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _actionRequired;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _contractorSign;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _chiefSupervisorSign;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _disciplineSupervisorSign;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _disciplineManagersSign;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _disciplineManagerName;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _disciplineSupervisorName;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _attachmentGroupId;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private int _isDeleted;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _createdDate;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _modifiedDate;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _dongName;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _disciplineName;
        [CommunityToolkit.Mvvm.ComponentModel.ObservableProperty]
        private string _subDisciplineName;
    }
}
