/*
 * Tests for trade checklist entry through TradeRepository on a non-resident project
 * (SupervisionTypeId 1) with one dong. NewGroup builds judged rows from the master items of a
 * discipline or sub-discipline, the way the input screen does. They are saved with or without log
 * linking. The tests then check the list, the tree counts, log mapping and document sequences,
 * editing in place, deletion and renumbering, and the text of the PDF reports. Assertions name
 * seeded disciplines such as 가설공사 and 방수공사 and their item counts, so they depend on the seed data.
 */
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using Xunit;

namespace Chicklist.Tests
{
    public class TradeTests
    {
        private readonly TradeRepository _repo = new TradeRepository();

        // 비상주감리(1) 프로젝트와 동 하나 (ProjectMGR 저장 순서).
        private static (ProjectModel project, DongInfoModel dong) NewProject(string name)
        {
            // SaveProject's return value is written back so that later calls use the new id.
            var projectRepo = new ProjectRepository();
            var project = new ProjectModel { ProjectName = name, SupervisionTypeId = 1 };
            project.ProjectId = projectRepo.SaveProject(project);
            var dongs = new ObservableCollection<DongInfoModel> { new DongInfoModel { DongName = "101동", BasementFloors = 1, GroundFloors = 3 } };
            projectRepo.SaveDongList(project.ProjectId, dongs);
            // The returned dong carries the DongId filled in by SaveDongList.
            return (project, dongs[0]);
        }

        // 공종 선택 트리(TradeEntryWindow)의 공종(2단계) 노드.
        private TradeTreeItem Discipline(int projectId, string name) =>
            _repo.GetTradeTreeMastersWithCount(projectId).SelectMany(m => m.SubItems).Single(d => d.Name == name);

        // CLTradeInputViewModel 순서: 마스터 항목으로 행을 만들고(LoadOrGenerateTradeItems), 판정과 머리글 값을 채운다(Save).
        private List<TradeItemModel> NewGroup(ProjectModel p, DongInfoModel dong, string discipline, TradeTreeItem sub,
                                              string date, int seq)
        {
            // The supervision type comes from the saved project, not from the caller.
            int svId = _repo.GetSupervisionTypeIdByProjectId(p.ProjectId);
            int discId = _repo.GetDisciplineIdByName(discipline);
            // A null sub passes a null id, so items of the whole discipline are returned; the row
            // then stores SubDisciplineId 0 and the name 일반.
            return _repo.GetChecklistItems(svId, discId, sub?.Id).Select(m => new TradeItemModel
            {
                ProjectId = p.ProjectId, DongId = dong.DongId, SupervisionTypeId = svId, DisciplineId = discId,
                SubDisciplineId = sub?.Id ?? 0, SubDisciplineName = sub == null ? "일반" : sub.Name, ItemId = m.ItemId,
                WorkTypeId = m.WorkTypeId, WorkTypeName = m.WorkTypeName, DongName = dong.DongName, IssuedDate = date,
                DisciplineName = discipline, ContentCategoryName = m.ContentCategoryName, ReviewDetail = m.ReviewDetail,
                FloorInfo = "2", Location = "계단실", ResultStatus = 1, DocumentNumber = $"TST-{discipline}-{seq:D3}",
                DocumentSeq = seq, ContractorCheckDate = date, SupervisorCheckDate = date,
                ManagerName = "김관리", AssistantName = "이보조"
            }).ToList();
        }

        // 트리에서 고른 공종의 항목을 판정해 일지 연동으로 저장하면, 목록·일지 매핑·문서순번·트리 건수에 나온다.
        [Fact]
        public void EntrySavesItemsAndMapsThemToOneLog()
        {
            var (p, dong) = NewProject("공종 입력 현장");
            var tree = _repo.GetTradeTreeMastersWithCount(p.ProjectId);
            // 가설공사 must be a leaf under 건축 with a real id, and 방수공사 must list its two
            // sub-disciplines in seed order.
            Assert.Contains(tree, m => m.Name == "건축" && m.SubItems.Any(d => d.Name == "가설공사" && d.Id > 0 && !d.SubItems.Any()));
            Assert.Contains(tree.SelectMany(m => m.SubItems), d => d.Name == "방수공사" && d.SubItems.Select(s => s.Name).SequenceEqual(new[] { "지하외벽방수", "옥상방수" }));
            Assert.Equal(0, Discipline(p.ProjectId, "가설공사").Count);

            // A new project has no saved sequences, so seq is expected to be 1, matching the 001
            // number asserted below.
            int seq = _repo.GetMaxDocumentSeq(p.ProjectId) + 1;
            var items = NewGroup(p, dong, "가설공사", null, "2025-03-10", seq);
            // The seed holds two master items for 가설공사.
            Assert.Equal(2, items.Count);
            Assert.True(_repo.SaveTradeWithLogTransaction(items, true));

            var listed = _repo.GetTradeItemsByProjectId(p.ProjectId);
            Assert.Equal(items.Select(i => (i.ReviewDetail, i.WorkTypeName, i.ContentCategoryName)).OrderBy(x => x),
                         listed.Select(i => (i.ReviewDetail, i.WorkTypeName, i.ContentCategoryName)).OrderBy(x => x));
            Assert.All(listed, i =>
            {
                Assert.Equal("101동", i.DongName);
                Assert.Equal("가설공사", i.DisciplineName);
                Assert.Equal("건축", i.MainDisciplineName);
                Assert.Equal(1, i.ResultStatus);
                Assert.Equal("TST-가설공사-001", i.DocumentNumber);
            });

            var log = Assert.Single(_repo.GetSupervisionLogList(p.ProjectId));
            // The created log takes the date, the dong and the DocumentSeq of the saved group.
            Assert.Equal(("2025-03-10", dong.DongId, seq), (log.IssuedDate, log.DongId, log.DocumentSeq));
            Assert.Equal(items.Select(i => i.CLTradeId.Value).OrderBy(x => x), _repo.GetLinkedTrades(log.LogId).Select(t => t.CLTradeId).OrderBy(x => x));
            Assert.Equal(seq, _repo.GetMaxDocumentSeq(p.ProjectId));
            // Two rows were saved, yet the tree count is 1.
            Assert.Equal(1, Discipline(p.ProjectId, "가설공사").Count);

            // 일지 연동 중 실패해 롤백된 저장을 다시 누르면 행이 실제로 들어간다 (새 ID가 남아 있으면 없는 행을 갱신한다).
            var retried = NewGroup(p, dong, "가설공사", null, "2025-03-11", seq + 1);
            // The trigger makes every SupervisionLog insert abort, so the linked save fails and
            // must roll back; dropping it in finally keeps later tests unaffected.
            TestDatabase.Sql("CREATE TRIGGER FailLogInsert BEFORE INSERT ON SupervisionLog BEGIN SELECT RAISE(ABORT, 'log'); END");
            try { Assert.False(_repo.SaveTradeWithLogTransaction(retried, true)); }
            finally { TestDatabase.Sql("DROP TRIGGER FailLogInsert"); }
            Assert.True(_repo.SaveTradeWithLogTransaction(retried, true));
            // Two rows from the first save plus two from the retry give 4, which shows the failed
            // attempt left no rows.
            Assert.Equal(4, _repo.GetTradeItemsByProjectId(p.ProjectId).Count);
        }

        // 그룹을 불러와 다시 저장하면 같은 행이 갱신되고 DocumentSeq·일자·담당자가 유지된다. 삭제는 숨기고, 정리는 번호를 다시 매긴다.
        [Fact]
        public void EditUpdatesTheGroupInPlaceThenDeleteAndRenumber()
        {
            var (p, dong) = NewProject("공종 수정 현장");
            // Sequence 7 is arbitrary; it checks that a re-save keeps the stored DocumentSeq
            // rather than recomputing it.
            Assert.True(_repo.SaveTradeWithLogTransaction(NewGroup(p, dong, "가설공사", null, "2025-04-01", 7), false));

            var leaf = _repo.GetTradeItemsByProjectId(p.ProjectId).First();
            // The group is reloaded by date, dong and discipline name, the same key the edit
            // screen uses.
            List<TradeItemModel> Group() => _repo.GetExistingTradeData(p.ProjectId, leaf.IssuedDate, leaf.DongId, leaf.DisciplineName);
            var group = Group();
            Assert.Equal(2, group.Count);
            Assert.All(group, i =>
            {
                Assert.Equal(7, i.DocumentSeq);
                Assert.Equal(("2025-04-01", "2025-04-01"), (i.ContractorCheckDate, i.SupervisorCheckDate));
                Assert.Equal(("김관리", "이보조"), (i.ManagerName, i.AssistantName));
                Assert.Equal("비상주감리", i.SupervisionTypeName);
            });

            group[0].ResultStatus = 2;
            group[0].Remark = "보완 요청";
            Assert.True(_repo.SaveTradeWithLogTransaction(group, false));
            var again = Group();
            // The same CLTradeIds come back, so the re-save updated rows instead of inserting.
            Assert.Equal(group.Select(i => i.CLTradeId).OrderBy(x => x), again.Select(i => i.CLTradeId).OrderBy(x => x));
            Assert.All(again, i => Assert.Equal(7, i.DocumentSeq));
            var edited = again.Single(i => i.CLTradeId == group[0].CLTradeId);
            Assert.Equal((2, "보완 요청"), (edited.ResultStatus.Value, edited.Remark));
            Assert.Equal(7, _repo.GetMaxDocumentSeq(p.ProjectId));

            // After the delete, the row is gone from both the project list and the group.
            Assert.True(_repo.DeleteTradeItem(edited.CLTradeId.Value));
            var rest = Assert.Single(_repo.GetTradeItemsByProjectId(p.ProjectId));
            Assert.Single(Group());

            // The renumbering writes both the document number and the sequence of the remaining
            // row.
            _repo.UpdateTradeDocumentOrder(rest.CLTradeId.Value, "TST-공종-001", 1);
            var renumbered = Assert.Single(Group());
            Assert.Equal(("TST-공종-001", 1), (renumbered.DocumentNumber, renumbered.DocumentSeq));
        }

        // 감리대장, 체크리스트, 둘을 합친 PDF에 제목과 한글 검사항목이 글자로 들어간다.
        [Fact]
        public void ReportsWriteTheItemsInKorean()
        {
            var (p, dong) = NewProject("공종 출력 현장");
            Assert.True(_repo.SaveTradeWithLogTransaction(NewGroup(p, dong, "가설공사", null, "2025-05-02", 1), false));
            var data = _repo.GetTradeItemsByProjectId(p.ProjectId);
            // Each call builds a new document from the same data; only the report type string
            // differs between Log and Checklist.
            TradePdfDocument Doc(string type) => new TradePdfDocument(data, p, type, true, true, true, true, _repo.GetSupervisorName(p.ProjectId), "굴림");

            // The temp files written here are not deleted.
            string Text(Action<string> write)
            {
                string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
                write(path);
                return PdfText.Read(path);
            }

            string log = Text(path => Doc("Log").GeneratePdf(path));
            string checklist = Text(path => Doc("Checklist").GeneratePdf(path));
            // Composing both documents into one container puts the log pages and the checklist
            // pages in a single PDF.
            string both = Text(path => Document.Create(c => { Doc("Log").Compose(c); Doc("Checklist").Compose(c); }).GeneratePdf(path));

            Assert.Contains("공종별감리체크리스트대장", log);
            Assert.Contains("비상주공사감리체크리스트", checklist);
            Assert.Contains("TST-가설공사-001", checklist);
            Assert.Contains("공종별감리체크리스트대장", both);
            Assert.Contains("비상주공사감리체크리스트", both);
            foreach (var text in new[] { log, checklist, both })
                Assert.All(data, i => Assert.Contains(i.ReviewDetail.Replace(" ", ""), text));
        }

        // 세부공종을 고르면 그 세부공종 항목만 나오고 그 노드만 건수가 붙는다; 공종만 고르면 세부공종 항목까지 모두 나온다.
        [Fact]
        public void SubDisciplineNarrowsItemsAndCounts()
        {
            var (p, dong) = NewProject("세부공종 현장");
            var roof = Discipline(p.ProjectId, "방수공사").SubItems.Single(s => s.Name == "옥상방수");

            // Without a sub-discipline, 방수공사 returns 2 items, one more than the single 옥상방수 item
            // below.
            Assert.Equal(2, _repo.GetChecklistItems(1, _repo.GetDisciplineIdByName("방수공사"), null).Count);
            var items = NewGroup(p, dong, "방수공사", roof, "2025-06-01", 1);
            var item = Assert.Single(items);
            Assert.Equal(roof.Id, item.SubDisciplineId);
            Assert.True(_repo.SaveTradeWithLogTransaction(items, false));

            var disc = Discipline(p.ProjectId, "방수공사");
            // The saved group counts for 방수공사 and for 옥상방수, while 지하외벽방수 stays at 0.
            Assert.Equal((1, 1, 0), (disc.Count, disc.SubItems.Single(s => s.Name == "옥상방수").Count, disc.SubItems.Single(s => s.Name == "지하외벽방수").Count));
            Assert.Equal("옥상방수", Assert.Single(_repo.GetTradeItemsByProjectId(p.ProjectId)).SubDisciplineName);
        }

        // 일지 연동: 같은 날짜·동·문서순번은 한 일지에 모이고, 다른 순번은 다음 번호의 새 일지가 된다.
        [Fact]
        public void LogIsSharedBySameDateDongAndSequence()
        {
            var (p, dong) = NewProject("일지 연동 현장");
            // Both saves use the same date, dong and sequence 1, so their four rows go into one
            // log.
            Assert.True(_repo.SaveTradeWithLogTransaction(NewGroup(p, dong, "가설공사", null, "2025-07-01", 1), true));
            Assert.True(_repo.SaveTradeWithLogTransaction(NewGroup(p, dong, "조적공사", null, "2025-07-01", 1), true));
            // Sequence 2 on the same date and dong makes a second log with the next number.
            Assert.True(_repo.SaveTradeWithLogTransaction(NewGroup(p, dong, "창호공사", null, "2025-07-01", 2), true));

            var logs = _repo.GetSupervisionLogList(p.ProjectId).OrderBy(l => l.DocumentSeq).ToList();
            Assert.Equal(2, logs.Count);
            Assert.Equal(4, _repo.GetLinkedTrades(logs[0].LogId).Count);
            Assert.Equal(new[] { "가설공사", "조적공사" }, logs[0].DisciplineName.Split(", ").OrderBy(s => s));
            Assert.Equal((2, "창호공사"), (_repo.GetLinkedTrades(logs[1].LogId).Count, logs[1].DisciplineName));
            Assert.EndsWith("-일지-001", logs[0].DocumentNumber);
            Assert.EndsWith("-일지-002", logs[1].DocumentNumber);
        }
    }
}
