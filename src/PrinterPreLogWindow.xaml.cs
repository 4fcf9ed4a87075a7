/*
 * Print-options dialog for the log that binds to itself and exposes a date range, an all-or-period
 * choice and whether to show document and page numbers. Only IsAllSelected and IsPeriodSelected
 * raise PropertyChanged, so only those two refresh the view when changed from code. Print rejects
 * a period whose start is after its end, then closes with a true DialogResult so the caller can
 * read the properties.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Chicklist;

public partial class PrinterPreLogWindow : Window, INotifyPropertyChanged
{
    // 외부에서 읽을 수 있는 최종 결과값
    public DateTime DateFrom { get; set; } = DateTime.Today;
    public DateTime DateTo { get; set; } = DateTime.Today;

    // 번호 표시 여부 속성
    public bool ShowDocNumber { get; set; } = true; // 문서번호 기본 표시
    public bool ShowPageNumber { get; set; } = true; // 페이지 번호 기본 표시

    private bool _isAllSelected = true;
    public bool IsAllSelected
    {
        get => _isAllSelected;
        set { _isAllSelected = value; OnPropertyChanged(); }
    }

    private bool _isPeriodSelected;
    public bool IsPeriodSelected
    {
        get => _isPeriodSelected;
        set { _isPeriodSelected = value; OnPropertyChanged(); }
    }

    public PrinterPreLogWindow()
    {
        InitializeComponent();

        // 바인딩 소스를 이 윈도우 자신으로 설정
        this.DataContext = this;
    }

    // 인쇄 실행 시
    private void Print_Click(object sender, RoutedEventArgs e)
    {
        // The range check runs only in period mode, so in all mode an inverted range passes
        // because the dates are not used.
        if (IsPeriodSelected && DateFrom > DateTo)
        {
            CustomMessageBox.Show("시작일이 종료일보다 늦을 수 없습니다.\n인쇄 기간을 다시 확인해 주세요.",
                "날짜 선택 오류", CustomMessageBox.MessageBoxType.Warning, this);
            return;
        }

        this.DialogResult = true;
        this.Close();
    }

    // 취소 시
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }

    /// <summary>
    /// Raised with the caller's member name through CallerMemberName, so the two setters need not
    /// pass it.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string name = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
