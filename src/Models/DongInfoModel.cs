/*
 * Describes one building of a project. The toolkit source generator turns each
 * [ObservableProperty] field into a notifying public property such as DongName, which is why the
 * class is partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class DongInfoModel : ObservableObject
    {
        public int DongId { get; set; }
        public int ProjectId { get; set; }

        [ObservableProperty] private string _dongName;
        [ObservableProperty] private int _basementFloors;
        [ObservableProperty] private int _groundFloors;
        [ObservableProperty] private string _description;
        [ObservableProperty] private int _isDeleted;
    }
}
