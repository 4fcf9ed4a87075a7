/*
 * Integration tests that run against the program's own SQLite database through its repositories
 * and DatabaseHelper. The first saves a project with its supervisors, discipline supervisors, a
 * contractor and a discipline manager. It reads them back in print order and checks the text of
 * the summary PDF. The second empties the Setup table to check insert-then-update, then restores
 * the earlier row in a finally block. The last two save step, trade and weather rows through
 * SaveAll, which wraps the three DatabaseHelper saves in one transaction. They tag rows with
 * random suffixes to find them in the shared database and delete their rows at the end.
 */
using Chicklist.Data;
using Chicklist.Models;
using Chicklist.ViewModels;
using Microsoft.Data.Sqlite;
using QuestPDF.Fluent;
using Xunit;

namespace Chicklist.Tests
{
    /// <summary>
    /// The tests share one database file and leave rows behind, so assertions select rows by the
    /// project id or tag they created rather than by counts over whole tables.
    /// </summary>
    public class SummarySetupItemTests
    {
        // 저장한 프로젝트·감리자·건축사보·시공자·관리자를 Print 와 같은 순서로 읽어 총괄표 PDF 에 쓴다.
        [Fact]
        public void SummaryPdfHoldsProjectSupervisorsAndContractor()
        {
            var projectRepo = new ProjectRepository();
            // SaveProject returns the new id, and every later save and load is keyed on this pid.
            int pid = projectRepo.SaveProject(new ProjectModel
            {
                ProjectName = "총괄표시험현장", PermitNumber = "2024-77", SupervisionTypeId = 2,
                ContractPeriodStart = new DateTime(2024, 3, 1), ContractPeriodEnd = new DateTime(2024, 3, 30)
            });
            new SupervisorDataAccess().SaveSupervisor(new SupervisorsModel { SupervisorName = "한빛건축", LicenseNumber = "감리-101", ResponsiblePerson = "김총괄" }, pid);
            new DisciplineSupervisorDataAccess().SaveAllDisciplineSupervisors(new List<DisciplineSupervisorModel>
            {
                new() { DisciplineName = "건축", SupervisorName = "이건축" },
                new() { DisciplineName = "구조", SupervisorName = "박구조" }
            }, pid);
            var contractorRepo = new ContractorRepository();
            // The contractor must be saved before its manager, because SaveContractor fills
            // contractor.Id, which becomes the manager's ContractorId.
            var contractor = new ContractorModel { ProjectId = pid, ContractorName = "대한건설", RegistrationNumber = "등록-202", ResponsiblePerson = "최현장" };
            contractorRepo.SaveContractor(contractor);
            contractorRepo.SaveDisciplineManager(new ContractorManagerModel { ContractorId = contractor.Id, DisciplineName = "철근", ManagerName = "정관리" });

            // MainWindowViewModel.Print 의 읽기 순서
            var project = projectRepo.LoadProjectList().Single(p => p.ProjectId == pid);
            // With no Setup row, LoadSetup returns null and the PDF falls back to the Malgun
            // Gothic font.
            string fontName = new SetupRepository().LoadSetup()?.FontName_SummaryReport ?? "Malgun Gothic";
            var sup = new SupervisorDataAccess().GetSupervisorByProjectId(pid);
            // Soft-deleted discipline supervisors are filtered out here, so the PDF only gets rows
            // still marked live.
            var discList = new DisciplineSupervisorDataAccess().GetDisciplineSupervisorsByProjectId(pid).Where(d => !d.IsDeleted).ToList();
            // First throws if the project has no contractor, so the test fails here rather than
            // inside the PDF code.
            var cont = new ContractorRepository().GetContractorsByProject(pid).First();
            var managers = new ContractorRepository().GetDisciplineManagers(cont.Id);

            // A GUID in the temp file name keeps concurrent or leftover files from colliding.
            string path = Path.Combine(Path.GetTempPath(), $"Summary_{pid}_{Guid.NewGuid():N}.pdf");
            new SummaryPdfDocument(project, sup, discList, cont, managers, fontName).GeneratePdf(path);
            // The text is read before the file is deleted; if an assertion below fails, the temp
            // file is already gone.
            string text = PdfText.Read(path);
            File.Delete(path);

            // Besides the saved names, the text must hold the type label the assertions expect for
            // SupervisionTypeId 2, the manager's discipline, and the contract period written with
            // dots and joined by a tilde.
            foreach (var expected in new[] { "총괄표시험현장", "2024-77", "상주감리", "한빛건축", "감리-101", "김총괄", "이건축", "박구조",
                                             "대한건설", "등록-202", "최현장", "정관리", "철근", "2024.03.01~2024.03.30" })
                Assert.Contains(expected, text);
        }

        // 설정 창의 LoadSetup -> SaveSetup. 빈 표는 null, 첫 저장은 INSERT, 다음 저장은 같은 행 UPDATE.
        [Fact]
        public void SetupIsInsertedThenUpdatedAndLoadedBack()
        {
            var repo = new SetupRepository();
            // The current row, if any, is kept so the finally block can put it back after the
            // table is emptied.
            var before = repo.LoadSetup();
            TestDatabase.Sql("DELETE FROM Setup;");
            try
            {
                // An empty Setup table must load as null, not as a default model.
                Assert.Null(repo.LoadSetup());

                var setup = new SetupModel
                {
                    SupervisorName = "홍길동", LicenseNumber = "A-1",
                    FontName_SummaryReport = "맑은 고딕", StepSupervisionLogFont = "돋음", StepChecklistFont = "바탕체",
                    TradeSupervisionLogFont = "굴림", TradeChecklistFont = "맑은 고딕", FontName_DailySupervisionLog = "바탕체",
                    UseDocumentNumber = 0, DocumentNumberPrefix = "OLD",
                    SignatureImage = new byte[] { 1, 2, 3 }, SignatureFileName = "sign.png", SignatureImageUpdatedAt = new DateTime(2024, 5, 1)
                };
                // The first save inserts and writes the new key back into setup.SetupId, which the
                // update below relies on.
                repo.SaveSetup(setup);
                int id = setup.SetupId;
                Assert.True(id > 0);

                // Only some fields change before the second save, so the checks below show that a
                // save with a non-zero SetupId updates the row in place rather than inserting.
                setup.UseDocumentNumber = 1;
                setup.DocumentNumberPrefix = "HB";
                setup.StepChecklistFont = "굴림";
                setup.SignatureImage = new byte[] { 9, 8 };
                repo.SaveSetup(setup);

                var loaded = repo.LoadSetup();
                Assert.Equal(id, loaded.SetupId);
                Assert.Equal(("홍길동", "A-1"), (loaded.SupervisorName, loaded.LicenseNumber));
                // StepChecklistFont must read back as the new value while the other five fonts
                // keep their first values.
                Assert.Equal(new[] { "맑은 고딕", "돋음", "굴림", "굴림", "맑은 고딕", "바탕체" },
                    new[] { loaded.FontName_SummaryReport, loaded.StepSupervisionLogFont, loaded.StepChecklistFont,
                            loaded.TradeSupervisionLogFont, loaded.TradeChecklistFont, loaded.FontName_DailySupervisionLog });
                Assert.Equal((1, "HB", "sign.png"), (loaded.UseDocumentNumber, loaded.DocumentNumberPrefix, loaded.SignatureFileName));
                Assert.Equal(new byte[] { 9, 8 }, loaded.SignatureImage);
                // The update did not touch SignatureImageUpdatedAt, and the stored value must
                // survive the second save unchanged.
                Assert.Equal(new DateTime(2024, 5, 1), loaded.SignatureImageUpdatedAt);
                // SQLite returns COUNT(*) as a 64-bit integer, so the expected value is 1L; one
                // row proves that the second save did not insert.
                Assert.Equal(1L, TestDatabase.Sql("SELECT COUNT(*) FROM Setup;"));
            }
            finally
            {
                TestDatabase.Sql("DELETE FROM Setup;");
                // The saved row was deleted above, so SetupId is reset to 0 to make SaveSetup
                // insert it again as a new row.
                if (before != null) { before.SetupId = 0; repo.SaveSetup(before); }
            }
        }

        // 항목 관리 창의 Load* -> 한 트랜잭션의 SaveStepItems / SaveTradeItems / SaveWeatherInfo -> Load*
        [Fact]
        public void ItemManagerSavesStepTradeAndWeatherInOneTransaction()
        {
            var db = DatabaseHelper.Instance;
            // The first 8 hex characters of a GUID tag every text value, so Single finds exactly
            // this run's rows among seeded and older ones.
            string tag = Guid.NewGuid().ToString("N")[..8];
            // The trade item needs real master names, so the first entry of each master list is
            // taken; First throws if a list is empty.
            string mainName = db.LoadMainDisciplines().First(), discName = db.LoadDisciplines().First(),
                   subName = db.LoadSubDisciplines().First(), contentName = db.LoadContentCategories().First();

            var step = new StepItemModel { StageName = "공사단계", SupervisionTypeName = "상주감리", WorkTypeName = "기본업무", ReviewCategory = "분류" + tag, ReviewDetail = "단계" + tag };
            var trade = new TradeItemModel
            {
                SupervisionTypeName = "비상주감리", MainDisciplineName = mainName, DisciplineName = discName, SubDisciplineName = subName,
                WorkTypeName = "기본외업무", ContentCategoryName = contentName, ReviewDetail = "공종" + tag, StandardReference = "KCS-1"
            };
            var kept = new WeatherInfoModel { SkyCondition = "맑음" + tag };
            var dropped = new WeatherInfoModel { SkyCondition = "비" + tag };
            // Both weathers are saved so that the second pass can delete one that really exists.
            SaveAll(new[] { step }, new[] { trade }, new[] { kept, dropped });

            var loadedStep = db.LoadStepItems().Single(s => s.ReviewDetail == "단계" + tag);
            Assert.Equal(("공사단계", "상주감리", "기본업무", "분류" + tag), (loadedStep.StageName, loadedStep.SupervisionTypeName, loadedStep.WorkTypeName, loadedStep.ReviewCategory));
            // The ids are resolved from the names on save; the assertions expect stage 2, type 2
            // and work type 1 for these seeded names.
            Assert.Equal((2, 2, 1), (loadedStep.StageNameId, loadedStep.SupervisionTypeId, loadedStep.WorkTypeId));
            var loadedTrade = db.LoadTradeItems().Single(t => t.ReviewDetail == "공종" + tag);
            Assert.Equal(("비상주감리", mainName, discName, subName, "기본외업무", contentName, "KCS-1"),
                (loadedTrade.SupervisionTypeName, loadedTrade.MainDisciplineName, loadedTrade.DisciplineName, loadedTrade.SubDisciplineName,
                 loadedTrade.WorkTypeName, loadedTrade.ContentCategoryName, loadedTrade.StandardReference));
            var weathers = db.LoadWeatherInfo();
            var loadedKept = weathers.Single(w => w.SkyCondition == "맑음" + tag);
            var loadedDropped = weathers.Single(w => w.SkyCondition == "비" + tag);

            // 수정·삭제: 단계 항목은 IsDeleted=1 로 남고, 날씨는 실제로 지워진다.
            loadedStep.IsDeleted = 1;
            // Only names and text change here; the assertion later shows that changing
            // WorkTypeName alone changes what is loaded back.
            loadedTrade.StandardReference = "KCS-2";
            loadedTrade.WorkTypeName = "기본업무";
            loadedKept.SkyCondition = "흐림" + tag;
            loadedDropped.IsDeleted = 1;
            SaveAll(new[] { loadedStep }, new[] { loadedTrade }, new[] { loadedKept, loadedDropped });

            // A step row with IsDeleted=1 is left out of LoadStepItems even though it stays in the
            // table.
            Assert.DoesNotContain(db.LoadStepItems(), s => s.ItemId == loadedStep.ItemId);
            var updatedTrade = db.LoadTradeItems().Single(t => t.ItemId == loadedTrade.ItemId);
            Assert.Equal(("KCS-2", "기본업무"), (updatedTrade.StandardReference, updatedTrade.WorkTypeName));
            weathers = db.LoadWeatherInfo();
            Assert.Equal("흐림" + tag, weathers.Single(w => w.WeatherId == loadedKept.WeatherId).SkyCondition);
            Assert.DoesNotContain(weathers, w => w.WeatherId == loadedDropped.WeatherId);

            // 시험 행 정리
            TestDatabase.Sql($"DELETE FROM ChecklistItemStep WHERE ItemId = {loadedStep.ItemId};");
            TestDatabase.Sql($"DELETE FROM ChecklistItemTrade WHERE ItemId = {loadedTrade.ItemId};");
            TestDatabase.Sql($"DELETE FROM WeatherInfo WHERE WeatherId = {loadedKept.WeatherId};");
        }

        // 추가한 뒤 저장 전에 삭제한 날씨는 저장하지 않는다.
        [Fact]
        public void WeatherAddedThenDeletedIsNotSaved()
        {
            string sky = "안개" + Guid.NewGuid().ToString("N")[..8];
            // A weather with no saved id that is already flagged deleted must not be inserted at
            // all, so its sky text never appears on load.
            SaveAll(Array.Empty<StepItemModel>(), Array.Empty<TradeItemModel>(), new[] { new WeatherInfoModel { SkyCondition = sky, IsDeleted = 1 } });
            Assert.DoesNotContain(DatabaseHelper.Instance.LoadWeatherInfo(), w => w.SkyCondition == sky);
        }

        // ItemManagerViewModel.SaveAndClose 와 같은 저장
        private static void SaveAll(IEnumerable<StepItemModel> steps, IEnumerable<TradeItemModel> trades, IEnumerable<WeatherInfoModel> weathers)
        {
            // All three saves share one connection and transaction; if any of them throws, the
            // using block disposes tran without Commit and the whole save is rolled back.
            var db = DatabaseHelper.Instance;
            using var conn = new SqliteConnection(db.ConnectionString);
            conn.Open();
            using var tran = conn.BeginTransaction();
            db.SaveStepItems(steps, conn, tran);
            db.SaveTradeItems(trades, conn, tran);
            db.SaveWeatherInfo(weathers, conn, tran);
            tran.Commit();
        }
    }
}
