/*
 * Holds one checklist step record as plain settable properties with no logic of its own. Dates are
 * kept as strings and flags such as IsCompliant and IsDeleted as ints, so any parsing, formatting
 * or range checking is left to the code that fills or reads these objects.
 */
namespace Chicklist.Models
{
    public class CLStep
    {
        public int CLStepId { get; set; }
        public int ProjectId { get; set; }
        public int DongId { get; set; }
        public string DongName { get; set; }
        public int SupervisionTypeId { get; set; }
        public int StageId { get; set; }
        public int WorkTypeId { get; set; }
        public int ChecklistItemStepId { get; set; }
        public string DocumentNumber { get; set; }
        /// <summary>
        /// None of the date strings are checked on assignment, so empty or malformed values are
        /// stored as given.
        /// </summary>
        public string IssuedDate { get; set; }
        public string PeriodStart { get; set; }
        public string PeriodEnd { get; set; }
        /// <summary>
        /// An int rather than a bool, so any integer is accepted here without a check.
        /// </summary>
        public int IsCompliant { get; set; }
        public string ActionRequired { get; set; }
        public string ChiefSupervisorSign { get; set; }
        public string ArchitectAssistantSign { get; set; }
        public int IsDeleted { get; set; }
        public string CreatedDate { get; set; }
        public string ModifiedDate { get; set; }
        public int DocumentSeq { get; set; }
        public string Category { get; set; }
        public int DisciplineSupervisorId { get; set; }
        public string ReviewCategory { get; set; }
        public string ReviewDetail { get; set; }
        public string ChecklistItemName { get; set; }
        public string WorkTypeName { get; set; }
        public string StageName { get; set; }
    }
}
