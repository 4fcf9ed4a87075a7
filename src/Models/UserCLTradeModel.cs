/*
 * Holds the fields of one UserCLTrade record as an observable model. Each [ObservableProperty]
 * field generates a public property that raises change notifications, for example ReviewDetail
 * from _reviewDetail. Dates are kept as text and IsDeleted as an int flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class UserCLTradeModel : ObservableObject
    {
        [ObservableProperty]
        private int _userCLTradeId;

        [ObservableProperty]
        private int _projectId;

        [ObservableProperty]
        private int _logId;

        [ObservableProperty]
        private string _disciplineAndSub;

        [ObservableProperty]
        private string _workAndCategory;

        [ObservableProperty]
        private string _reviewDetail;

        [ObservableProperty]
        private string _issuedDate;

        [ObservableProperty]
        private int _isDeleted;

        [ObservableProperty]
        private string _createdAt;

        [ObservableProperty]
        private string _updatedAt;
    }
}
