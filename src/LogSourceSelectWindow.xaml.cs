/*
 * Dialog that lets the user pick a log date and some of the passed-in groups, then hands them back
 * through DialogResult, SelectedDate and SelectedGroups. The window is its own data context, so
 * the list and the date picker bind to its properties. On confirm it re-reads the picker, asks the
 * repository whether this project already has a log on that date, and stops if so. Groups count as
 * chosen by their IsSelected flag, and an empty choice closes the dialog only after the user
 * confirms it.
 */
using Chicklist.Data;
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Chicklist
{
    public partial class LogSourceSelectWindow : Window
    {
        private readonly TradeRepository _repo;
        private readonly int _projectId;
        public List<TradeGroupModel> UnmappedGroups { get; set; }

        /// <summary>
        /// True for a null list as well as an empty one, so bindings can show an empty state
        /// without a separate null check.
        /// </summary>
        public bool IsListEmpty => UnmappedGroups == null || !UnmappedGroups.Any();

        public DateTime SelectedDate { get; set; } = DateTime.Today;
        public List<TradeGroupModel> SelectedGroups { get; private set; } = new List<TradeGroupModel>();

        // 생성자에서 projectId를 반드시 받아와야 합니다.
        public LogSourceSelectWindow(List<TradeGroupModel> unmappedGroups, int projectId)
        {
            InitializeComponent();

            _projectId = projectId;
            _repo = new TradeRepository();

            UnmappedGroups = unmappedGroups;

            if (LogDatePicker.SelectedDate == null)
                SelectedDate = DateTime.Today;

            this.DataContext = this;
            LogDatePicker.SelectedDate = SelectedDate;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // 1. 달력의 최신 날짜 값을 반영
            if (LogDatePicker.SelectedDate.HasValue)
                SelectedDate = LogDatePicker.SelectedDate.Value;

            // Only the date part is kept, as four-digit year, month and day, so the time of day
            // never affects the duplicate check against the repository.
            string selectedDateString = SelectedDate.ToString("yyyy-MM-dd");

            // 2. 중복 생성 방지 로직
            if (_repo.IsLogExistsByDate(_projectId, selectedDateString))
            {
                // CustomMessageBox를 사용하여 아름다운 경고창 표시
                CustomMessageBox.Show(
                    $"{selectedDateString} 날짜의 감리일지가 이미 존재합니다.\n기존 일지를 수정하시거나 다른 날짜를 선택해주세요.",
                    "중복 생성 제한",
                    CustomMessageBox.MessageBoxType.Warning,
                    this); // 소유자(this) 명시
                return;
            }

        // --------------------------------------------------------
        // '체크됨(IsSelected)' 속성만 체크하여 선택된 공종을 찾습니다.
        SelectedGroups = UnmappedGroups.Where(x => x.IsSelected).ToList();

            // With nothing checked the user may still create an empty log; declining the prompt
            // keeps the dialog open with the date unchanged.
            if (!SelectedGroups.Any())
            {
                if (!CustomMessageBox.Show(
                    "선택된 공종이 없습니다. 입력한 날짜로 빈 일지를 생성할까요?",
                    "생성 확인",
                    CustomMessageBox.MessageBoxType.Confirm,
                    this)) // 소유자(this) 명시 (선택 창만 넘어감 문제 해결)
                {
                    return;
                }
            }

            // Setting DialogResult closes the modal dialog; the caller then reads SelectedDate and
            // SelectedGroups.
            this.DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
