/*
 * Represents a checklist step for data binding. IsSelected, IsCompliant and ActionRequired raise
 * change notifications, and the other properties are plain. IsCompliant is also exposed as three
 * bool properties so each option can bind separately, and any change to it refreshes all three.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Chicklist.Models
{
    public partial class ChecklistItemStep : ObservableObject
    {
        public int ItemId { get; set; }

        public string StageName { get; set; } = string.Empty;

        public string WorkTypeName { get; set; } = string.Empty;

        public string ItemName { get; set; } = string.Empty;

        public string ReviewDetail { get; set; } = string.Empty;

        public string ReviewCategory { get; set; } = string.Empty;

        public int SupervisionType { get; set; }

        public int StageId { get; set; }

        public int WorkType { get; set; }

        [ObservableProperty]
        private bool _isSelected;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CompliantChecked), nameof(NonCompliantChecked), nameof(NotApplicableChecked))]
        private int _isCompliant; // 1 = 준수, 2 = 미준수, 3 = 해당없음

        // XAML 바인딩용 bool 속성
        public bool CompliantChecked
        {
            // Reads the field directly, so a value outside 1 to 3, such as the default 0, leaves
            // all three options false.
            get => _isCompliant == 1;
            // Setting false is ignored. For example, choosing NonCompliantChecked sets 2 through
            // IsCompliant, after which CompliantChecked reads false without its setter being
            // called.
            set { if (value) IsCompliant = 1; }
        }
        public bool NonCompliantChecked
        {
            get => _isCompliant == 2;
            set { if (value) IsCompliant = 2; }
        }
        public bool NotApplicableChecked
        {
            get => _isCompliant == 3;
            set { if (value) IsCompliant = 3; }
        }

        [ObservableProperty]
        private string _actionRequired = string.Empty;
    }
}
