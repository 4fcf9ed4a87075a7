/*
 * Represents one step-checklist row tied to a project, stage and dong, with INotifyPropertyChanged
 * implemented by hand. Only DongId, DongName, StageName, DocumentNumber, the two period dates and
 * IsSelected raise notifications, and the other properties are plain auto-properties that refresh
 * no binding. Changing either period date also announces PeriodRange, because that text is
 * computed from both dates.
 */
namespace Chicklist.Models
{
    using System;
    using System.ComponentModel;

    public class StepItem : INotifyPropertyChanged
    {
        public int CLStepId { get; set; }
        public int ProjectId { get; set; }
        public int SupervisionTypeId { get; set; }
        public int StageId { get; set; }

        private int _dongId;
        public int DongId
        {
            get => _dongId;
            set
            {
                _dongId = value;
                OnPropertyChanged(nameof(DongId));
            }
        }

        private string _dongName;
        public string DongName
        {
            get => _dongName;
            set
            {
                _dongName = value;
                OnPropertyChanged(nameof(DongName));
            }
        }

        private string _stageName;
        public string StageName
        {
            get => _stageName;
            set
            {
                _stageName = value;
                OnPropertyChanged(nameof(StageName));
            }
        }

        public int WorkTypeId { get; set; }
        public int ChecklistItemStepId { get; set; }

        private string _documentNumber;
        public string DocumentNumber
        {
            get => _documentNumber;
            set
            {
                _documentNumber = value;
                OnPropertyChanged(nameof(DocumentNumber));
            }
        }

        /// <summary>
        /// Held as a string, while the period dates are DateTime values.
        /// </summary>
        public string IssuedDate { get; set; }

        private DateTime _periodStart;
        public DateTime PeriodStart
        {
            get => _periodStart;
            set
            {
                _periodStart = value;
                OnPropertyChanged(nameof(PeriodStart));
                // PeriodRange has no field of its own, so this setter must announce it as well, or
                // a bound range label keeps showing the old start date.
                OnPropertyChanged(nameof(PeriodRange));
            }
        }

        private DateTime _periodEnd;
        public DateTime PeriodEnd
        {
            get => _periodEnd;
            set
            {
                _periodEnd = value;
                OnPropertyChanged(nameof(PeriodEnd));
                // Announces PeriodRange for the same reason as the start-date setter.
                OnPropertyChanged(nameof(PeriodRange));
            }
        }

        /// <summary>
        /// Joins both dates formatted as yyyy-MM-dd with " ~ " between them, and an unset date
        /// shows as 0001-01-01.
        /// </summary>
        public string PeriodRange => $"{PeriodStart:yyyy-MM-dd} ~ {PeriodEnd:yyyy-MM-dd}";

        /// <summary>
        /// DetailStep and TaskDetail both return ReviewDetail and raise no notification of their
        /// own, and ReviewDetail raises none either, so setting it does not refresh views bound to
        /// these.
        /// </summary>
        public string DetailStep => ReviewDetail;
        public string TaskDetail => ReviewDetail;

        public int IsCompliant { get; set; }
        public string ActionRequired { get; set; }
        public string ChiefSupervisorSign { get; set; }
        public string ArchitectAssistantSign { get; set; }
        public int IsDeleted { get; set; }
        public DateTime CreatedDate { get; set; }
        public DateTime ModifiedDate { get; set; }
        public int DocumentSeq { get; set; }
        public string Category { get; set; }
        public int DisciplineSupervisorId { get; set; }
        public string ReviewCategory { get; set; }
        public string ReviewDetail { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Unlike the other setters, this one compares before notifying, so assigning the
                // same value raises no event.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call skips raising the event when no handler is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
