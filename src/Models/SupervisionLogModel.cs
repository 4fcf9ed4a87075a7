/*
 * Holds one supervision log record as bindable state. For each private field below, the MVVM
 * toolkit generates a public property that raises change notification when its value changes, so
 * bound views refresh.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Web.WebView2.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace Chicklist.Models
{
    public partial class SupervisionLogModel : ObservableObject
    {
        [ObservableProperty]
        int _logId;

        [ObservableProperty]
        int _projectId;

        /// <summary>
        /// Kept as text rather than DateTime, so the generated property does no date checking;
        /// CreatedAt and UpdatedAt are the same.
        /// </summary>
        [ObservableProperty]
        string _issuedDate;

        [ObservableProperty]
        string _weather;

        [ObservableProperty]
        string _documentNumber;

        [ObservableProperty]
        int _documentSeq;

        [ObservableProperty]
        string _category;

        [ObservableProperty]
        string _specialNote;

        [ObservableProperty]
        string _issueAndAction;

        [ObservableProperty]
        int _isDeleted;

        [ObservableProperty]
        string _createdAt;

        [ObservableProperty]
        string _updatedAt;

        /// <summary>
        /// Only names are held here, with no matching id fields, unlike the step item model.
        /// </summary>
        [ObservableProperty]
        string _disciplineName;   // 공종명

        [ObservableProperty]
        string _subDisciplineName;    // 세부공종명

        [ObservableProperty]
        string _supervisorName;     // 감리원명

        [ObservableProperty]
        string _assistantName;    // 보좌요원명

    }

   
}
