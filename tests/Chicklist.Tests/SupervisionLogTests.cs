/*
 * Tests for the supervision log workflow in TradeRepository. Each test makes its own project with
 * one dong, then saves judged trade rows for up to three fixed dates. Unmapped trade groups are
 * read, logs are created from them or empty, the edit save is run by reflection, logs are deleted
 * and renumbered, and the log PDF is printed. Expected document numbers come from Num, which uses
 * the current Setup prefix. The helpers follow the order of the view models they stand in for, so
 * a change there should be mirrored here.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using UglyToad.PdfPig;
using Xunit;
using UserTradeModel = Chicklist.ViewModels.SupervisionLogEditViewModel.UserTradeModel;

namespace Chicklist.Tests
{
    public class SupervisionLogTests
    {
        /// <summary>
        /// Three consecutive dates used as IssuedDate strings; ordinal string order equals date
        /// order, which the OrderBy calls below rely on.
        /// </summary>
        private const string D1 = "2031-03-05", D2 = "2031-03-06", D3 = "2031-03-07";
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own repository.
        /// </summary>
        private readonly TradeRepository _repo = new();

        // 일지 번호의 접두어: 설정(Setup)의 DocumentNumberPrefix, 설정이 없으면 'NON'
        private static string Num(int seq) => $"{new SetupRepository().LoadSetup()?.DocumentNumberPrefix ?? "NON"}-일지-{seq:D3}";

        // 동 하나를 가진 새 프로젝트
        private static (ProjectModel project, int dongId) NewProject(string name)
        {
            var projects = new ProjectRepository();
            var project = new ProjectModel { ProjectName = name, SupervisionTypeId = 2 };
            // The return value is ignored; SaveProject is relied on to fill project.ProjectId.
            projects.SaveProject(project);
            var dongs = new ObservableCollection<DongInfoModel> { new DongInfoModel { DongName = "101동", GroundFloors = 5 } };
            projects.SaveDongList(project.ProjectId, dongs);
            // SaveDongList is relied on to write the new DongId back into the collection item.
            return (project, dongs[0].DongId);
        }

        // 시드 DB의 공종이 다른 마스터 항목 두 개
        private static (TradeItemModel a, TradeItemModel b) TwoMasters()
        {
            var items = DatabaseHelper.Instance.LoadTradeItems();
            var a = items.First();
            // First throws if every seeded trade item shares one discipline; the tests need two
            // disciplines to get two groups on one date.
            return (a, items.First(x => x.DisciplineId != a.DisciplineId));
        }

        // CLTradeInputViewModel.Save 처럼 판정한 항목을 저장 (감리일지 등록 여부는 addToLog)
        private List<int> SaveTrades(ProjectModel p, int dongId, string date, bool addToLog, params TradeItemModel[] masters)
        {
            // Each master becomes one judged row on the given date, with floor 3 and location 거실,
            // which the PDF test later expects as (101동/3층/거실).
            var items = masters.Select(m => new TradeItemModel
            {
                ProjectId = p.ProjectId, DongId = dongId, ItemId = m.ItemId, SupervisionTypeId = m.SupervisionTypeId,
                DisciplineId = m.DisciplineId, SubDisciplineId = m.SubDisciplineId, WorkTypeId = m.WorkTypeId,
                ResultStatus = 1, IssuedDate = date, FloorInfo = "3", Location = "거실", DocumentNumber = "NON-검측-001"
            }).ToList();
            Assert.True(_repo.SaveTradeWithLogTransaction(items, addToLog));
            // After a successful save every CLTradeId is set, so .Value is read without a null
            // check.
            return items.Select(x => x.CLTradeId.Value).ToList();
        }

        // SupervisionLogViewModel.LoadSupervisionLogs: 목록 + 연결된 공종의 동
        private List<LogItemModel> LoadLogs(int projectId)
        {
            var logs = _repo.GetSupervisionLogList(projectId);
            foreach (var item in logs)
            {
                // A log with no linked trades gets DongId 0 and keeps an empty BuildingName.
                item.DongId = _repo.GetLinkedTrades(item.LogId).FirstOrDefault()?.DongId ?? 0;
                if (item.DongId > 0) item.BuildingName = _repo.GetDongNameById(item.DongId);
            }
            return logs;
        }

        // 수정 창의 저장(SupervisionLogEditViewModel.SaveLogAndTrades). 생성자가 WPF(CollectionViewSource)를 쓰므로 필드만 채워 부른다.
        private static void SaveEdit(int projectId, LogItemModel log, params string[] userDetails)
        {
            var t = typeof(SupervisionLogEditViewModel);
            const BindingFlags f = BindingFlags.NonPublic | BindingFlags.Instance;
            // GetUninitializedObject skips the constructor; only the three fields set below exist,
            // so SaveLogAndTrades must not touch anything else. If a field is renamed, GetField
            // returns null and SetValue throws.
            var vm = RuntimeHelpers.GetUninitializedObject(t);
            t.GetField("_projectId", f).SetValue(vm, projectId);
            t.GetField("_log", f).SetValue(vm, log);
            // UserCLTrades is an auto-property, so its compiler-named backing field is set
            // directly.
            t.GetField("<UserCLTrades>k__BackingField", f).SetValue(vm, new ObservableCollection<UserTradeModel>(
                userDetails.Select(d => new UserTradeModel { DisciplineAndSub = "사용자 공종", WorkAndCategory = "사용자 항목", ReviewDetail = d })));
            Assert.True((bool)t.GetMethod("SaveLogAndTrades", f).Invoke(vm, null));
        }

        // 일지에 연결되지 않은 공종 그룹(날짜 x 공종)을 골라 일지를 만들고, 고른 것이 없으면 빈 일지를 만든다.
        [Fact]
        public void CreateLogsFromUnmappedTradeGroupsOrEmpty()
        {
            var (p, dong) = NewProject("감리일지 생성 현장");
            var (a, b) = TwoMasters();
            var day1 = SaveTrades(p, dong, D1, false, a, b);
            var day2 = SaveTrades(p, dong, D2, false, a);

            var groups = _repo.GetUnmappedTradeGroups(p.ProjectId);
            // Two masters on D1 and one on D2 give three groups: D1 × discipline a, D1 ×
            // discipline b, and D2 × a.
            Assert.Equal(3, groups.Count);
            Assert.Equal(new[] { day1[0] }, groups.Single(g => g.IssuedDate == D1 && g.DisciplineId == a.DisciplineId).TradeIdList);
            Assert.Equal(new[] { day1[1] }, groups.Single(g => g.IssuedDate == D1 && g.DisciplineId == b.DisciplineId).TradeIdList);
            Assert.Equal(new[] { day2[0] }, groups.Single(g => g.IssuedDate == D2).TradeIdList);

            // LogSourceSelectWindow: 고른 날짜에 일지가 없으면 체크한 그룹으로 생성
            Assert.False(_repo.IsLogExistsByDate(p.ProjectId, D2));
            groups.ForEach(g => g.IsSelected = true);
            // All three groups are passed with D2 as the chosen date, yet the assertions below
            // expect one log per group date (D1 and D2), not one log on D2.
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D2, groups.Where(g => g.IsSelected).ToList()));

            var logs = _repo.GetSupervisionLogList(p.ProjectId);
            Assert.Equal(new[] { D1, D2 }, logs.Select(l => l.IssuedDate).OrderBy(d => d));
            // The two logs get sequences 1 and 2 in the Setup prefix.
            Assert.Equal(new[] { Num(1), Num(2) }, logs.Select(l => l.DocumentNumber).OrderBy(n => n));
            Assert.Equal(day1.OrderBy(i => i), _repo.GetLinkedTrades(logs.Single(l => l.IssuedDate == D1).LogId).Select(t => t.CLTradeId).OrderBy(i => i));
            // Every group is now mapped, so none remain unmapped.
            Assert.Empty(_repo.GetUnmappedTradeGroups(p.ProjectId));
            Assert.True(_repo.IsLogExistsByDate(p.ProjectId, D2));

            // 선택한 공종이 없으면 고른 날짜로 빈 일지
            Assert.False(_repo.IsLogExistsByDate(p.ProjectId, D3));
            // An empty group list still creates a log on the chosen date, taking the next number
            // (3).
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D3, new List<TradeGroupModel>()));
            var empty = Assert.Single(_repo.GetSupervisionLogList(p.ProjectId), l => l.IssuedDate == D3);
            Assert.Equal(Num(3), empty.DocumentNumber);
            Assert.Empty(_repo.GetLinkedTrades(empty.LogId));
            Assert.True(_repo.IsLogExistsByDate(p.ProjectId, D3));
        }

        // 목록, 수정 저장, 삭제, 문서번호 정리
        [Fact]
        public void ListEditDeleteAndRenumberLogs()
        {
            var (p, dong) = NewProject("감리일지 수정 현장");
            var (a, b) = TwoMasters();
            var day1 = SaveTrades(p, dong, D1, false, a, b);
            var day2 = SaveTrades(p, dong, D2, false, a);
            // The unmapped groups span D1 and D2, so this call makes two logs; with the empty D3
            // log that gives the three counted below.
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D1, _repo.GetUnmappedTradeGroups(p.ProjectId)));
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D3, new List<TradeGroupModel>()));

            var logs = LoadLogs(p.ProjectId);
            Assert.Equal(3, logs.Count);
            var log1 = logs.Single(l => l.IssuedDate == D1);
            // The list joins the linked disciplines with a comma and space, in an order the test
            // does not depend on.
            Assert.Equal(new[] { a.DisciplineName, b.DisciplineName }.OrderBy(n => n), log1.DisciplineName.Split(", ").OrderBy(n => n));
            Assert.Equal("3", log1.FloorInfo);
            Assert.Equal("거실", log1.Location);
            Assert.Equal("101동", log1.BuildingName);
            var linked = _repo.GetLinkedTrades(log1.LogId);
            Assert.Equal(day1.OrderBy(i => i), linked.Select(t => t.CLTradeId).OrderBy(i => i));
            // A linked trade's CheckResult carries the master item's ReviewDetail.
            Assert.Equal(a.ReviewDetail, linked.Single(t => t.CLTradeId == day1[0]).CheckResult);

            // 수정 창 저장: 날씨·특기사항·지적사항과 사용자 입력 항목
            log1.Weather = "맑음";
            log1.SpecialNote = "특기 사항 1";
            log1.IssueAndAction = "지적 및 처리 1";
            SaveEdit(p.ProjectId, log1, "사용자 점검 1", "사용자 점검 2");
            var saved = _repo.GetSupervisionLogList(p.ProjectId).Single(l => l.LogId == log1.LogId);
            // DongId is expected to match the project's dong after the edit save.
            Assert.Equal(("맑음", "특기 사항 1", "지적 및 처리 1", dong), (saved.Weather, saved.SpecialNote, saved.IssueAndAction, saved.DongId));
            Assert.Equal(new[] { "사용자 점검 1", "사용자 점검 2" }, _repo.GetUserTrades(log1.LogId).Select(u => u.ReviewDetail));

            // 삭제: 일지와 연결이 숨겨지고 공종은 다시 미연결이 된다
            var log2 = logs.Single(l => l.IssuedDate == D2);
            Assert.True(_repo.DeleteSupervisionLog(log2.LogId));
            Assert.DoesNotContain(_repo.GetSupervisionLogList(p.ProjectId), l => l.LogId == log2.LogId);
            Assert.Empty(_repo.GetLinkedTrades(log2.LogId));
            // Deleting the D2 log frees its trade, which shows up again as the single unmapped
            // group.
            Assert.Equal(day2, Assert.Single(_repo.GetUnmappedTradeGroups(p.ProjectId)).TradeIdList);
            Assert.False(_repo.IsLogExistsByDate(p.ProjectId, D2));

            // 문서번호 정리: 남은 일지를 날짜순으로 다시 번호 매김
            Assert.True(_repo.ReorganizeSupervisionLogNumbers(p.ProjectId));
            var renumbered = _repo.GetSupervisionLogList(p.ProjectId).OrderBy(l => l.IssuedDate).ToList();
            // The deleted D2 log leaves a gap; renumbering by date gives D1 number 1 and D3 number
            // 2.
            Assert.Equal(new[] { (D1, Num(1)), (D3, Num(2)) }, renumbered.Select(l => (l.IssuedDate, l.DocumentNumber)));
        }

        // 일지 한 건이 한 페이지, 공사명·날씨·특기사항·지적사항·공종 줄, 문서번호는 선택에 따라
        [Fact]
        public void LogReportPrintsOneLogPerPage()
        {
            var (p, dong) = NewProject("감리일지 출력 현장");
            var (a, b) = TwoMasters();
            SaveTrades(p, dong, D1, false, a);
            SaveTrades(p, dong, D2, false, b);
            // Trades on D1 and D2 turn into two logs, one per date, each edited below with its own
            // weather and notes.
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D1, _repo.GetUnmappedTradeGroups(p.ProjectId)));
            // i is the 1-based position by date, so the D1 log gets 맑음 and the suffix 1, and the
            // D2 log gets 흐림 and the suffix 2.
            foreach (var (log, i) in LoadLogs(p.ProjectId).OrderBy(l => l.IssuedDate).Select((l, i) => (l, i + 1)))
            {
                log.Weather = i == 1 ? "맑음" : "흐림";
                log.SpecialNote = $"특기사항{i}번";
                log.IssueAndAction = $"지적처리{i}번";
                SaveEdit(p.ProjectId, log, $"사용자점검{i}번");
            }

            // SupervisionLogViewModel.GenerateSupervisionLogPdf 의 순서
            var items = LoadLogs(p.ProjectId).OrderBy(l => l.IssuedDate).ToList();
            foreach (var item in items)
            {
                item.LinkedTrades = _repo.GetLinkedTrades(item.LogId);
                item.UserCLTrades = _repo.GetUserTrades(item.LogId);
                item.SupervisorName = "총괄감리자";
                item.AssistantName = "건축사보";
            }
            // With no Setup row, the daily log font falls back to Malgun Gothic.
            string font = new SetupRepository().LoadSetup()?.FontName_DailySupervisionLog ?? "Malgun Gothic";

            string[] Pages(bool showDocNum)
            {
                string path = Path.Combine(Path.GetTempPath(), $"감리일지_{Guid.NewGuid():N}.pdf");
                new SupervisionLogPdfDocument(items, p, font, showDocNum, true).GeneratePdf(path);
                using var pdf = PdfDocument.Open(path);
                // Whitespace is stripped from each page's text, so project names with spaces are
                // matched without them.
                return pdf.GetPages().Select(pg => string.Concat(pg.Text.Where(c => !char.IsWhiteSpace(c)))).ToArray();
            }

            var pages = Pages(true);
            // Two logs must give exactly two pages, so a log that spills onto a second page fails
            // here.
            Assert.Equal(2, pages.Length);
            for (int i = 0; i < 2; i++)
            {
                Assert.Contains("감리일지출력현장", pages[i]);
                Assert.Contains(i == 0 ? "맑음" : "흐림", pages[i]);
                Assert.Contains($"특기사항{i + 1}번", pages[i]);
                Assert.Contains($"지적처리{i + 1}번", pages[i]);
                Assert.Contains($"사용자점검{i + 1}번", pages[i]);
                Assert.Contains(items[i].DocumentNumber, pages[i]);
                Assert.Contains("(101동/3층/거실)", pages[i]);
                string detail = string.Concat((i == 0 ? a : b).ReviewDetail.Where(c => !char.IsWhiteSpace(c)));
                // Only the first 10 non-space characters of the master detail are checked; a
                // shorter ReviewDetail would throw here.
                Assert.Contains(detail[..10], pages[i]);
            }
            // With showDocNum false, neither log's document number may appear on any page.
            Assert.DoesNotContain(Pages(false), pg => pg.Contains(items[0].DocumentNumber) || pg.Contains(items[1].DocumentNumber));
        }

        // 이미 일지에 등록된 공종('감리일지 등록')과 삭제된 공종, 다른 프로젝트의 공종은 미연결 목록에 없다
        [Fact]
        public void UnmappedGroupsLeaveOutLoggedDeletedAndOtherProjectsTrades()
        {
            var (p, dong) = NewProject("미연결 공종 현장");
            var (other, otherDong) = NewProject("다른 현장");
            var (a, b) = TwoMasters();
            // Saving with addToLog true maps this trade to a log right away, which also makes
            // IsLogExistsByDate true for D1.
            var logged = SaveTrades(p, dong, D1, true, a);
            var deleted = SaveTrades(p, dong, D1, false, b);
            var kept = SaveTrades(p, dong, D2, false, b);
            // A trade in another project on D2 must not join this project's D2 group.
            SaveTrades(other, otherDong, D2, false, a);
            // The deleted trade must drop out of the unmapped groups.
            Assert.True(_repo.DeleteTradeItem(deleted[0]));

            var group = Assert.Single(_repo.GetUnmappedTradeGroups(p.ProjectId));
            Assert.Equal(kept, group.TradeIdList);
            Assert.True(_repo.IsLogExistsByDate(p.ProjectId, D1));
            Assert.False(_repo.IsLogExistsByDate(other.ProjectId, D1));
        }

        // 문서번호 정리 뒤 새 일지는 같은 접두어로 번호를 이어 받는다 (설정이 없을 때도 'NON')
        [Fact]
        public void NewLogAfterRenumberingContinuesTheNumbers()
        {
            var (p, _) = NewProject("번호 정리 현장");
            // D2 is created before D1, so the first numbers follow creation order: D2 gets 001 and
            // D1 gets 002.
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D2, new List<TradeGroupModel>()));
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D1, new List<TradeGroupModel>()));
            // After renumbering by date, D1 is 001 and D2 is 002, so the D3 log created next must
            // take 003.
            Assert.True(_repo.ReorganizeSupervisionLogNumbers(p.ProjectId));
            Assert.True(_repo.CreateLogWithMapping(p.ProjectId, D3, new List<TradeGroupModel>()));

            var numbers = _repo.GetSupervisionLogList(p.ProjectId).OrderBy(l => l.IssuedDate).Select(l => l.DocumentNumber);
            Assert.Equal(new[] { Num(1), Num(2), Num(3) }, numbers);
        }
    }
}
