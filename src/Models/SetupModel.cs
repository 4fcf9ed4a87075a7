/*
 * Holds the supervisor's setup: name, license number, one font name per report type (each
 * defaulting to 굴림), document-numbering options and a stored signature image with its file name
 * and timestamps. Although it derives from ObservableObject, every property is a plain
 * auto-property, so assigning one raises no change notification.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace Chicklist.Models
{
    public class SetupModel : ObservableObject
    {
        public int SetupId { get; set; }

        public string SupervisorName { get; set; } = "";
        public string LicenseNumber { get; set; } = "";

        public string FontName_SummaryReport { get; set; } = "굴림"; // 공사감리 보고서
        public string StepSupervisionLogFont { get; set; } = "굴림"; // 단계공사 감리일지
        public string StepChecklistFont { get; set; } = "굴림"; // 단계공사 체크리스트
        public string TradeSupervisionLogFont { get; set; } = "굴림"; // 공종별 감리일지
        public string TradeChecklistFont { get; set; } = "굴림"; // 공종별 체크리스트
        public string FontName_DailySupervisionLog { get; set; } = "굴림"; // 일일 감리일지

        /// <summary>
        /// Kept as an integer that defaults to 1, not as a bool.
        /// </summary>
        public int UseDocumentNumber { get; set; } = 1;
                                          
        public string DocumentNumberPrefix { get; set; } = "";

        /// <summary>
        /// Has no initializer, so it stays null until an image is assigned, unlike the string
        /// fields, which start empty.
        /// </summary>
        public byte[] SignatureImage { get; set; }

        public string SignatureFileName { get; set; } = "";

        public DateTime? SignatureImageUpdatedAt {  get; set; }

        public DateTime? CreatedAt { get; set; }

        public DateTime? UpdatedAt { get; set; }
    }
}
