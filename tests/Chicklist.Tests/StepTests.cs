/*
 * Tests for StepRepository and its stage checklist rows (CLStep). A group is saved as one row per
 * checklist item of a stage, and the tests list it, read it back by project, stage, period and
 * dong, renumber it and delete it. A report built from the rows is also checked as PDF text. The
 * helpers NewProject and SaveGroup build data in the same order as the app's view models. Each
 * test makes its own project, so counts filtered by project id are not affected by rows from other
 * tests in the shared database.
 */
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using Xunit;

namespace Chicklist.Tests
{
    public class StepTests
    {
        /// <summary>
        /// The repository opens checklist.db in the working directory. It has to reach the same
        /// database as ProjectRepository, because it reads projects that ProjectRepository saved in
        /// the helpers.
        /// </summary>
        private readonly StepRepository _repo = new StepRepository("Data Source=checklist.db;");

        // 비상주감리(1) 프로젝트와 동 두 개를 만든다 (ProjectMGR 저장 순서).
        private static (int projectId, int dongA, int dongB) NewProject(string name)
        {
            var projectRepo = new ProjectRepository();
            // Supervision type 1 is read back as "비상주감리" in the entry test. The checklist items
            // chosen by SaveGroup depend on this type.
            int id = projectRepo.SaveProject(new ProjectModel { ProjectName = name, ArchitecturalOwner = "홍길동", SupervisionTypeId = 1 });
            var dongs = new ObservableCollection<DongInfoModel>
            {
                new DongInfoModel { DongName = "101동" },
                new DongInfoModel { DongName = "102동" }
            };
            projectRepo.SaveDongList(id, dongs);
            // The dong ids are read from the models after SaveDongList, so this relies on
            // SaveDongList writing each new DongId back.
            return (id, dongs[0].DongId, dongs[1].DongId);
        }

        // CLStepInputViewModel.SaveCLStep 이 만드는 행과 같은 모양으로 저장한다.
        private void SaveGroup(int projectId, int dongId, int stageId, string start, string end,
                               string docNo = "", int seq = 0, int result = 1, string action = "")
        {
            // The id is looked up once per group and stamped on every row of the group.
            int disciplineSupervisorId = _repo.GetDisciplineSupervisorId(projectId);
            var project = _repo.GetProjectById(projectId);
            // One row is written for each checklist item of the stage and the project's
            // supervision type, so a group always holds as many rows as GetChecklistItemsByStage
            // returns.
            foreach (var item in _repo.GetChecklistItemsByStage(stageId, project.SupervisionTypeId))
            {
                // The supervision type and work type are copied from the checklist item, not from
                // the project. Every row of a group shares its document number, seq, period,
                // result and action.
                _repo.InsertCLStep(new CLStep
                {
                    ProjectId = projectId, DongId = dongId, SupervisionTypeId = item.SupervisionType, StageId = stageId,
                    WorkTypeId = item.WorkType, ChecklistItemStepId = item.ItemId, DocumentNumber = docNo, DocumentSeq = seq,
                    IssuedDate = "2024-03-20", PeriodStart = start, PeriodEnd = end, IsCompliant = result,
                    ActionRequired = action, Category = "단계", DisciplineSupervisorId = disciplineSupervisorId
                });
            }
        }

        // 단계 항목을 불러와 결과를 저장하면 목록에 동·단계·기간·검토내용과 함께 나오고, 다른 감리구분 행은 빠진다.
        [Fact]
        public void EntrySavesStageItemsAndListsThem()
        {
            var (pid, dongA, _) = NewProject("단계 입력 현장");
            var project = _repo.GetProjectById(pid);
            Assert.Equal("비상주감리", _repo.GetSupervisionTypeName(project.SupervisionTypeId));
            // No chief supervisor was saved for this project, so the repository returns the text
            // "미지정".
            Assert.Equal("미지정", _repo.GetChiefSupervisorName(pid));

            var items = _repo.GetChecklistItemsByStage(1, project.SupervisionTypeId);
            Assert.NotEmpty(items);
            Assert.All(items, i => Assert.Contains(i.WorkTypeName, new[] { "기본업무", "기본외업무" }));

            SaveGroup(pid, dongA, 1, "2024-03-01", "2024-03-15", action: "보완 요청");
            // This row has supervision type 2 while the project has type 1. The list count below
            // still equals items.Count, so GetCLStepItems leaves out rows of a different
            // supervision type.
            _repo.InsertCLStep(new CLStep
            {
                ProjectId = pid, DongId = dongA, SupervisionTypeId = 2, StageId = 1, WorkTypeId = 1,
                ChecklistItemStepId = items[0].ItemId, PeriodStart = "2024-03-01", PeriodEnd = "2024-03-15", IsCompliant = 1
            });

            var listed = _repo.GetCLStepItems(pid);
            Assert.Equal(items.Count, listed.Count);
            Assert.All(listed, x =>
            {
                Assert.Equal("101동", x.DongName);
                Assert.Equal("공사전단계", x.StageName);
                Assert.Equal("2024-03-01 ~ 2024-03-15", x.PeriodRange);
                Assert.Equal(1, x.IsCompliant);
                Assert.Equal("보완 요청", x.ActionRequired);
            });
            // The review details are compared after sorting, so the order in which the list
            // returns them does not matter.
            Assert.Equal(items.Select(i => i.ReviewDetail).OrderBy(s => s), listed.Select(x => x.ReviewDetail).OrderBy(s => s));

            // 기간 없이 저장된 행(InsertCLStep 은 빈 문자열로 쓴다)도 목록을 깨뜨리지 않는다.
            _repo.InsertCLStep(new CLStep
            {
                ProjectId = pid, DongId = dongA, SupervisionTypeId = 1, StageId = 1, WorkTypeId = 1,
                ChecklistItemStepId = items[0].ItemId, IsCompliant = 1
            });
            // A row saved with no period fields is still listed, and the count grows by exactly
            // one.
            Assert.Equal(items.Count + 1, _repo.GetCLStepItems(pid).Count);
        }

        // 그룹을 다시 읽고, 문서번호를 정리하고, 삭제한다.
        [Fact]
        public void GroupIsReadRenumberedAndDeleted()
        {
            var (pid, dongA, _) = NewProject("단계 목록 현장");
            SaveGroup(pid, dongA, 2, "2024-04-01", "2024-04-30", "DOC-단계-001", 1, result: 2, action: "재시공");
            // The only group was saved with seq 1, so the highest document seq for the project is
            // 1.
            Assert.Equal(1, _repo.GetMaxDocumentSeq(pid));

            // The group is read with the period given as DateTime values, while it was saved with
            // text periods, so the two forms must match.
            var group = _repo.GetCLStepsByStageAndPeriod(pid, 2, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), dongA);
            Assert.NotEmpty(group);
            Assert.All(group, c =>
            {
                Assert.Equal("DOC-단계-001", c.DocumentNumber);
                Assert.Equal("2024-03-20", c.IssuedDate);
                Assert.Equal(2, c.IsCompliant);
                Assert.Equal("재시공", c.ActionRequired);
                Assert.Equal("공사단계", c.StageName);
                Assert.False(string.IsNullOrEmpty(c.WorkTypeName));
            });

            // 문서번호 정리 (OrganizeDocumentNumbers)
            foreach (var item in _repo.GetCLStepItems(pid))
                _repo.UpdateDocumentOrder(item.CLStepId, "DOC-단계-007", 7);
            // Every row now has seq 7 and one shared number, so the maximum is 7 and that number
            // is also the last one.
            Assert.Equal(7, _repo.GetMaxDocumentSeq(pid));
            Assert.Equal("DOC-단계-007", _repo.GetLastDocumentNumber(pid));
            Assert.All(_repo.GetCLStepItems(pid), x => Assert.Equal("DOC-단계-007", x.DocumentNumber));

            // Deleting the project's only group leaves no rows. The seq maximum then falls to 0
            // and the last document number is empty.
            _repo.DeleteCLStepsByStageAndPeriod(pid, 2, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), dongA);
            Assert.Empty(_repo.GetCLStepItems(pid));
            Assert.Empty(_repo.GetCLStepsByStageAndPeriod(pid, 2, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30), dongA));
            Assert.Equal(0, _repo.GetMaxDocumentSeq(pid));
            Assert.Equal(string.Empty, _repo.GetLastDocumentNumber(pid));
        }

        // 수정 저장(OpenEditWindow -> SaveCLStep)은 그룹을 지우고 다시 넣되, 목록에서 읽은 문서 순번을 유지한다.
        [Fact]
        public void EditKeepsDocumentSeqAndReplacesGroup()
        {
            var (pid, dongA, _) = NewProject("단계 수정 현장");
            SaveGroup(pid, dongA, 3, "2024-05-01", "2024-05-10", "DOC-단계-003", 3);
            int count = _repo.GetCLStepItems(pid).Count;

            var target = _repo.GetCLStepItems(pid).First();
            Assert.Equal(3, target.DocumentSeq);
            // The edit deletes the group by the stage, period and dong of the row read from the
            // list, then saves it again with that row's document number and seq.
            _repo.DeleteCLStepsByStageAndPeriod(pid, 3, target.PeriodStart, target.PeriodEnd, target.DongId);
            SaveGroup(pid, target.DongId, 3, "2024-05-01", "2024-05-10", target.DocumentNumber, target.DocumentSeq, result: 3);

            var listed = _repo.GetCLStepItems(pid);
            Assert.Equal(count, listed.Count);
            Assert.All(listed, x => Assert.Equal(3, x.IsCompliant));
            // Saving the group again keeps seq 3 instead of taking a new number, and the row count
            // is unchanged.
            Assert.Equal(3, _repo.GetMaxDocumentSeq(pid));
        }

        // 같은 단계·같은 기간이라도 동이 다르면 다른 그룹: 읽기와 삭제가 다른 동을 건드리지 않는다.
        [Fact]
        public void GroupsOfOtherDongsAreKeptApart()
        {
            var (pid, dongA, dongB) = NewProject("단계 두 동 현장");
            SaveGroup(pid, dongA, 1, "2024-06-01", "2024-06-30", result: 1);
            SaveGroup(pid, dongB, 1, "2024-06-01", "2024-06-30", result: 2);
            // Both dongs get identical groups, so half of the total is the size of one dong's
            // group.
            int perDong = _repo.GetCLStepItems(pid).Count / 2;
            var start = new DateTime(2024, 6, 1);
            var end = new DateTime(2024, 6, 30);

            var groupA = _repo.GetCLStepsByStageAndPeriod(pid, 1, start, end, dongA);
            Assert.Equal(perDong, groupA.Count);
            Assert.All(groupA, c => Assert.Equal("101동", c.DongName));

            // Only dong A's group is deleted. Dong B's rows stay even though they share the stage
            // and the period.
            _repo.DeleteCLStepsByStageAndPeriod(pid, 1, start, end, dongA);
            var left = _repo.GetCLStepItems(pid);
            Assert.Equal(perDong, left.Count);
            Assert.All(left, x => Assert.Equal("102동", x.DongName));
        }

        // 감리대장, 체크리스트, 통합 출력 PDF에 공사명·단계명·검토내용이 한글로 들어간다.
        [Theory]
        [InlineData("Log")]
        [InlineData("Checklist")]
        [InlineData("Both")]
        public void ReportHoldsProjectStagesAndDetails(string reportType)
        {
            // The project name contains no spaces, because PdfText.Read strips every space from
            // the PDF text before it is compared.
            var (pid, dongA, dongB) = NewProject("단계보고서현장");
            SaveGroup(pid, dongA, 1, "2024-07-01", "2024-07-05", "DOC-단계-001", 1);
            SaveGroup(pid, dongA, 3, "2024-07-06", "2024-07-31", "DOC-단계-002", 2, result: 2, action: "보완");
            SaveGroup(pid, dongB, 1, "2024-07-01", "2024-07-05", "DOC-단계-003", 3); // 같은 단계·기간의 다른 동

            // CLStepViewModel.ExecuteActualPrint 순서
            QuestPDF.Settings.License = LicenseType.Community;
            // Only rows with IsCompliant 1 or 2 go into the report, sorted by stage, then period
            // start, then review category. This keeps data[0] and data[^1] at the two ends of the
            // report.
            var data = _repo.GetCLStepItems(pid).Where(x => x.IsCompliant == 1 || x.IsCompliant == 2)
                .OrderBy(x => x.StageId).ThenBy(x => x.PeriodStart).ThenBy(x => x.ReviewCategory).ToList();
            string path = Path.Combine(Path.GetTempPath(), $"step-{reportType}-{Guid.NewGuid():N}.pdf");
            new StepPdfDocument(data, _repo.GetProjectById(pid), reportType, true, true,
                                _repo.GetChiefSupervisorName(pid), _repo.GetDisciplineSupervisorName(pid), "굴림").GeneratePdf(path);

            // Spaces are removed from the text, so every expected string below is compared with
            // its spaces removed as well.
            string text = PdfText.Read(path);

            Assert.Contains("공사전단계", text);
            Assert.Contains("공사완료단계", text);
            Assert.Contains(data[0].ReviewDetail.Replace(" ", ""), text);
            Assert.Contains(data[^1].ReviewDetail.Replace(" ", ""), text);
            if (reportType != "Checklist")
            {
                Assert.Contains("단계별감리체크리스트대장", text);
                // 대장: 동마다 (기간, 세부 단계) 한 줄씩
                int categories = data.Where(x => x.DongId == dongA && x.StageId == 1).Select(x => x.ReviewCategory).Distinct().Count();
                // Splitting on the period text and subtracting one counts how often it appears.
                // Dong A and dong B share that stage 1 period, and each adds one line per distinct
                // review category. With 3 categories that makes 6 occurrences, or 7 pieces.
                Assert.Equal(2 * categories, text.Split("2024.07.01~2024.07.05").Length - 1);
            }
            if (reportType != "Log")
            {
                Assert.Contains("단계보고서현장", text);
                Assert.All(new[] { "DOC-단계-001", "DOC-단계-002", "DOC-단계-003" }, n => Assert.Contains(n, text));
                // 체크리스트: 동·기간 그룹마다 한 장, 항목은 한 번씩
                string detail = data[0].ReviewDetail.Replace(" ", "");
                // Each piece after a page title is one checklist page. A Split length of at most 2
                // means the first review detail appears at most once on each page.
                Assert.All(text.Split("단계별감리업무CheckList").Skip(1), page => Assert.True(page.Split(detail).Length <= 2));
            }
        }
    }
}
