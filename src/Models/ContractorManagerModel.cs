/*
 * Holds one contractor's manager assignment as a bindable item. Its text fields and participation
 * dates raise change notifications through ObservableObject, and DurationDays is recomputed from
 * the two dates on every read. The date setters also announce DurationDays, so views bound to it
 * refresh whenever either date changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Chicklist.Models
{
    public class ContractorManagerModel : ObservableObject
    {
        /// <summary>
        /// Id and ContractorId are plain auto-properties and raise no change notification when set.
        /// </summary>
        public int Id { get; set; }
        public int ContractorId { get; set; }

        private string _contractorName;
        public string ContractorName
        {
            get => _contractorName;
            set => SetProperty(ref _contractorName, value);
        }

        private string _registrationNumber;
        public string RegistrationNumber
        {
            get => _registrationNumber;
            set => SetProperty(ref _registrationNumber, value);
        }

        private string _responsiblePerson;
        public string ResponsiblePerson
        {
            get => _responsiblePerson;
            set => SetProperty(ref _responsiblePerson, value);
        }

        private string _disciplineName;
        public string DisciplineName
        {
            get => _disciplineName;
            set => SetProperty(ref _disciplineName, value);
        }

        private string _managerName;
        public string ManagerName
        {
            get => _managerName;
            set => SetProperty(ref _managerName, value);
        }

        private string _licenseNumber;
        public string LicenseNumber
        {
            get => _licenseNumber;
            set => SetProperty(ref _licenseNumber, value);
        }

        private DateTime? _participationStartDate;
        public DateTime? ParticipationStartDate
        {
            get => _participationStartDate;
            set
            {
                // SetProperty returns true only when the value actually changed, so DurationDays
                // is announced only in that case.
                if (SetProperty(ref _participationStartDate, value))
                    OnPropertyChanged(nameof(DurationDays));
            }
        }

        private DateTime? _participationEndDate;
        public DateTime? ParticipationEndDate
        {
            get => _participationEndDate;
            set
            {
                if (SetProperty(ref _participationEndDate, value))
                    OnPropertyChanged(nameof(DurationDays));
            }
        }

        /// <summary>
        /// Deletion flag stored as an int rather than a bool.
        /// </summary>
        private int _isDeleted;
        public int IsDeleted
        {
            get => _isDeleted;
            set => SetProperty(ref _isDeleted, value);
        }

        /// <summary>
        /// Counts days inclusively. A start of 1 March and an end of 3 March give 2 + 1 = 3. An end
        /// five days before the start gives -4, which is clamped to 0, and a missing date gives 0.
        /// TimeSpan.Days counts whole days only, so time-of-day parts can lower the result.
        /// </summary>
        public int DurationDays =>
            ParticipationStartDate.HasValue && ParticipationEndDate.HasValue
                ? Math.Max((ParticipationEndDate.Value - ParticipationStartDate.Value).Days + 1, 0)
                : 0;
    }
}
