/*
 * Holds a contractor registered under a project, with its registration details and inspection
 * period, as a bindable item. Every property except Id and ProjectId raises a change notification
 * through SetProperty when its value changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Chicklist.Models
{
    public class ContractorModel : ObservableObject
    {
        public int Id { get; set; }
        public int ProjectId { get; set; }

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

        /// <summary>
        /// Unlike ContractorManagerModel, the inspection dates feed no derived property, so setting
        /// them notifies only themselves. Either date may be null.
        /// </summary>
        private DateTime? _inspectionStartDate;
        public DateTime? InspectionStartDate
        {
            get => _inspectionStartDate;
            set => SetProperty(ref _inspectionStartDate, value);
        }

        private DateTime? _inspectionEndDate;
        public DateTime? InspectionEndDate
        {
            get => _inspectionEndDate;
            set => SetProperty(ref _inspectionEndDate, value);
        }

        /// <summary>
        /// Deletion flag stored as an int.
        /// </summary>
        private int _isDeleted;
        public int IsDeleted
        {
            get => _isDeleted;
            set => SetProperty(ref _isDeleted, value);
        }
    }
}
