/*
 * Backs the edit window for one supervision log. The constructor loads the log's linked checklist
 * rows and its user-entered findings through TradeRepository, and it sets up a sorted, grouped
 * view of the linked rows. It also fills in supervisor names from the project when the log has
 * none. Findings are added and removed only in memory until Save. Save then updates the log row
 * and replaces all of its stored findings inside one SQLite transaction. If loading fails, a flag
 * blocks saving, so an incomplete list cannot overwrite the stored findings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.Sqlite;
using Chicklist.Models;
using Chicklist.Data;

namespace Chicklist.ViewModels
{
    public partial class SupervisionLogEditViewModel : ObservableObject
    {
        /// <summary>
        /// Set once in the constructor. It is used for the supervisor lookup and is written onto
        /// every inserted finding row.
        /// </summary>
        private readonly int _projectId;
        private bool _loadFailed; // 연계/사용자 목록을 못 읽으면 저장이 기존 사용자 지적을 지우지 않도록 막는다

        [ObservableProperty] 
        private LogItemModel _log;

        [ObservableProperty] 
        private string _projectName;

        /// <summary>
        /// The default view over LinkedTrades holds the sorting and grouping, so bindings must
        /// target this view rather than the collection to show the groups.
        /// </summary>
        public ICollectionView LinkedTradesView { get; private set; }

        public ObservableCollection<string> WeatherList { get; }

        private readonly TradeRepository _repo = new(null);

        // 연계 CL 리스트
        public ObservableCollection<LinkedTradeDto> LinkedTrades { get; } = new();

        // 사용자 지적 리스트
        public ObservableCollection<UserTradeModel> UserCLTrades { get; } = new();

        /// <summary>
        /// Typed as object so a grid can bind any row to it. DeleteUserTrade acts only when it
        /// holds a UserTradeModel.
        /// </summary>
        [ObservableProperty] 
        private object _selectedUserTrade;


        public SupervisionLogEditViewModel(
            LogItemModel item, 
            ObservableCollection<string> weatherList, 
            int projectId, 
            string projectName)
        {
            Log = item;
            WeatherList = weatherList;
            _projectId = projectId;
            ProjectName = projectName;

            // 그룹화 껍데기 설치
            LinkedTradesView = CollectionViewSource.GetDefaultView(this.LinkedTrades);
            SetupViewGrouping();

            LoadData();

            // Defaults are loaded only when the name is blank or holds the placeholder text.
            // LoadDefaultSupervisors then also overwrites AssistantName, even if that field
            // already had a value.
            if (string.IsNullOrWhiteSpace(Log.SupervisorName) || Log.SupervisorName == "정보 없음")
            {
                LoadDefaultSupervisors();
            }
        }

        private void SetupViewGrouping()
        {
            // 데이터 정렬 규칙
            LinkedTradesView.SortDescriptions.Clear();
            // Sorts rows inside each group by WorkType, then CLTradeId. The property names are
            // plain strings, so renaming a LinkedTradeDto property silently disables this sort.
            LinkedTradesView.SortDescriptions.Add(new SortDescription("WorkType", ListSortDirection.Ascending));
            LinkedTradesView.SortDescriptions.Add(new SortDescription("CLTradeId", ListSortDirection.Ascending));

            // 그룹 판사 배치 (필드명 대소문자 정확히 매칭)
            LinkedTradesView.GroupDescriptions.Clear();
            // Adds two group levels, discipline outside and check item inside. With the rows
            // themselves, this gives the three tiers that the Refresh call refers to.
            LinkedTradesView.GroupDescriptions.Add(new PropertyGroupDescription("DisciplineDisplay"));
            LinkedTradesView.GroupDescriptions.Add(new PropertyGroupDescription("CheckItemName"));
        }

        private void LoadData()
        {
            try
            {
                // Clearing first keeps a repeated load from duplicating rows.
                LinkedTrades.Clear();
                var list = _repo.GetLinkedTrades(Log.LogId);
                foreach (var dto in list) LinkedTrades.Add(dto);

                LinkedTradesView.Refresh(); // 3계층 구조 적용

                UserCLTrades.Clear();
                var userList = _repo.GetUserTrades(Log.LogId);
                foreach (var u in userList) UserCLTrades.Add(u);
            }
            catch (Exception ex)
            {
                // This is set for any exception, including one thrown after UserCLTrades was only
                // partly filled. Save deletes and reinserts every finding from UserCLTrades, so
                // saving a partial list would drop stored rows.
                _loadFailed = true;
                CustomMessageBox.Show("연계 항목을 불러오지 못했습니다. 이 창에서는 저장할 수 없습니다.\n" + ex.Message, "로드 오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private void LoadDefaultSupervisors()
        {
            Log.SupervisorName = _repo.GetSupervisorName(_projectId);

            var disciplines = _repo.GetDisciplineSupervisors(_projectId);
            // A null or empty result falls back to the placeholder text. Otherwise the names are
            // comma-joined; for example, two supervisors A and B give "A, B".
            if (disciplines != null && disciplines.Any())
            {
                Log.AssistantName = string.Join(", ", disciplines);
            }
            else
            {
                Log.AssistantName = "정보 없음";
            }
        }


        [RelayCommand]
        private void Save(Window window)
        {
            if (_loadFailed)
            {
                CustomMessageBox.Show("연계 항목을 불러오지 못해 저장할 수 없습니다. 창을 다시 열어 주세요.", "저장 불가", CustomMessageBox.MessageBoxType.Warning);
                return;
            }
            try
            {
                // SaveLogAndTrades either returns true or throws, so the success message appears
                // only after the commit has happened.
                if (SaveLogAndTrades())
                {
                    CustomMessageBox.Show("감리일지가 성공적으로 저장되었습니다.", "저장 완료", CustomMessageBox.MessageBoxType.Info);
                    // Do NOT close the window automatically
                }
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("저장 중 오류가 발생했습니다:\n" + ex.Message, "저장 오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        private bool SaveLogAndTrades()
        {
            using var conn = new SqliteConnection(DatabaseHelper.Instance.ConnectionString);
            conn.Open();
            using var trans = conn.BeginTransaction();
            try
            {
                // One timestamp string serves as UpdatedAt, as CreatedAt for every inserted
                // finding, and as the fallback issued date.
                string today = DateTime.Now.ToString("yyyy-MM-dd");

                using var cmd = new SqliteCommand(@"UPDATE SupervisionLog 
                          SET Weather=@W, 
                              SpecialNote=@S, 
                              IssueAndAction=@I, 
                              IssuedDate=@D,
                              DongId=@Dong,
                              UpdatedAt=@Today 
                          WHERE LogId=@Id", conn, trans);

                // Null text fields are stored as empty strings.
                cmd.Parameters.AddWithValue("@W", Log.Weather ?? "");
                cmd.Parameters.AddWithValue("@S", Log.SpecialNote ?? "");
                cmd.Parameters.AddWithValue("@I", Log.IssueAndAction ?? "");

                // Invalid date fallback
                string issuedDateSafe = DateTime.TryParse(Log.IssuedDate, out var dt) ? dt.ToString("yyyy-MM-dd") : today;
                cmd.Parameters.AddWithValue("@D", issuedDateSafe);
                
                cmd.Parameters.AddWithValue("@Dong", Log.DongId);
                cmd.Parameters.AddWithValue("@Id", Log.LogId);
                cmd.Parameters.AddWithValue("@Today", today);
                
                cmd.ExecuteNonQuery();

                // Findings carry no stored ids here, so the whole set for the log is replaced: all
                // rows are deleted, then the current list is inserted. An empty UserCLTrades
                // leaves the log with no findings.
                using var delCmd = new SqliteCommand(@"DELETE FROM UserCLTrade WHERE LogId = @Id", conn, trans);
                delCmd.Parameters.AddWithValue("@Id", Log.LogId);
                delCmd.ExecuteNonQuery();

                foreach (var tr in UserCLTrades)
                {
                    // Every row is inserted as not deleted and stamped with today's date, so
                    // earlier creation dates of re-saved findings are not kept.
                    using var insCmd = new SqliteCommand(@"INSERT INTO UserCLTrade 
                          (ProjectId, LogId, DisciplineAndSub, WorkAndCategory, ReviewDetail, IsDeleted, CreatedAt) 
                          VALUES (@P, @L, @Dis, @Work, @Det, 0, @Today)", conn, trans);
                          
                    insCmd.Parameters.AddWithValue("@P", this._projectId);
                    insCmd.Parameters.AddWithValue("@L", Log.LogId);
                    insCmd.Parameters.AddWithValue("@Dis", tr.DisciplineAndSub ?? "");
                    insCmd.Parameters.AddWithValue("@Work", tr.WorkAndCategory ?? "");
                    insCmd.Parameters.AddWithValue("@Det", tr.ReviewDetail ?? "");
                    insCmd.Parameters.AddWithValue("@Today", today);
                    
                    insCmd.ExecuteNonQuery();
                }

                // The commit is reached only if every statement succeeded. Any exception rolls
                // back the log update, the delete and all inserts, then rethrows to Save, which
                // reports it.
                trans.Commit();
                return true;
            }
            catch
            {
                trans.Rollback();
                throw;
            }
        }


        [RelayCommand]
        private void Print()
        {
            try
            {
                CustomMessageBox.Show("PDF 리포트 생성을 시작합니다.", "인쇄 알림", CustomMessageBox.MessageBoxType.Info);
            }
            catch (Exception ex)
            {
                CustomMessageBox.Show("출력 중 오류가 발생했습니다:\n" + ex.Message, "출력 오류", CustomMessageBox.MessageBoxType.Warning);
            }
        }

        [RelayCommand]
        private void AddUserTrade()
        {
            // Fields start as empty strings so the grid shows blank, editable cells.
            var newItem = new UserTradeModel
            {
                DisciplineAndSub = "",
                WorkAndCategory = "",
                ReviewDetail = ""
            };

            UserCLTrades.Add(newItem);
            // Selecting the new row means an immediate Delete acts on it.
            SelectedUserTrade = newItem;
        }

        [RelayCommand]
        private void DeleteUserTrade()
        {
            if (SelectedUserTrade is UserTradeModel item)
            {
                if (CustomMessageBox.Show("선택한 항목을 삭제하시겠습니까?", "삭제 확인", CustomMessageBox.MessageBoxType.Confirm))
                {
                    // The item is removed only from the in-memory list. The database row
                    // disappears at the next Save, when the set is rewritten.
                    UserCLTrades.Remove(item);
                }
            }
            else
            {
                CustomMessageBox.Show("삭제할 항목을 먼저 선택해주세요.", "알림", CustomMessageBox.MessageBoxType.Info);
            }
        }



        [RelayCommand]
        private void Close(Window window)
        {
            // The null-conditional call makes the command do nothing when no window is passed.
            window?.Close();
        }

        // [공통] 연계 CL
        public class LinkedTradeDto
        {
            public string DisciplineDisplay { get; set; }
            public string CheckItemName { get; set; }
            public string CheckResult { get; set; }
            public int CLTradeId {get;set;}
            public string WorkType {get;set;}
            public int DongId {get;set;}
        }

        // [사용자] 지적사항
        public class UserTradeModel : ObservableObject
        {
            private string _disciplineAndSub;
            private string _workAndCategory;
            private string _reviewDetail;

            public string DisciplineAndSub
            {
                get => _disciplineAndSub;
                set => SetProperty(ref _disciplineAndSub, value);
            }

            public string WorkAndCategory
            {
                get => _workAndCategory;
                set => SetProperty(ref _workAndCategory, value);
            }

            public string ReviewDetail
            {
                get => _reviewDetail;
                set => SetProperty(ref _reviewDetail, value);
            }
        }
    }
}
