/*
 * Round-trip tests for the project, supervisor and contractor stores. Each test first saves a
 * fresh project through ProjectRepository. It then saves rows in the order the matching view model
 * uses, reads them back and checks values, ids and soft deletes. Every test works on its own
 * project, and lookups filter by that project's id, because the database is shared between tests.
 * Saves are expected to write the new Id back into the model, and later saves with that Id are
 * expected to update the same row.
 */
using System.Collections.ObjectModel;
using Chicklist.Data;
using Chicklist.Models;
using Xunit;

namespace Chicklist.Tests
{
    public class ProjectTests
    {
        // ProjectOverviewViewModel.SaveAll 순서: SaveProject -> 동 ProjectId 지정 -> SaveDongList
        private static ProjectModel SaveNewProject(ProjectRepository repo, string name)
        {
            // Two dongs are given, and only the first has a Description. ContractPeriodStart and
            // ContractPeriodEnd are nine days apart, which the load test expects to be shown as
            // "10 일간".
            var project = new ProjectModel
            {
                ProjectName = name,
                PermitNumber = "001",
                Location = "서울시 중구",
                ArchitecturalOwner = "홍길동",
                Architect = "김건축",
                ProjectScale = "지상5층 지하1층",
                TotalArea = "10.50",
                Floors = "5",
                MainPurpose = "업무시설",
                MainStructure = "철근콘크리트조",
                SupervisionTypeId = 2,
                PermitDate = new DateTime(2024, 1, 2),
                StartDate = new DateTime(2024, 2, 1),
                PlannedCompletionDate = new DateTime(2025, 3, 31),
                ContractPeriodStart = new DateTime(2024, 2, 1),
                ContractPeriodEnd = new DateTime(2024, 2, 10),
                DongCount = 2,
                Dongs = new ObservableCollection<DongInfoModel>
                {
                    new DongInfoModel { DongName = "101동", BasementFloors = 1, GroundFloors = 5, Description = "주동" },
                    new DongInfoModel { DongName = "102동", BasementFloors = 0, GroundFloors = 3 }
                }
            };
            // The dongs start with ProjectId 0, so the loop gives each one the saved id before
            // SaveDongList writes them. A dong that already has an id keeps it.
            int savedId = repo.SaveProject(project);
            foreach (var d in project.Dongs)
                if (d.ProjectId == 0) d.ProjectId = savedId;
            repo.SaveDongList(savedId, project.Dongs);
            // Callers read saved.ProjectId from the returned model, so this relies on SaveProject
            // writing the new id back into the model as well as returning it.
            return project;
        }

        // 새 프로젝트와 동 두 개를 저장하면 LoadProject 가 값, 날짜, 동을 그대로 돌려준다.
        [Fact]
        public void NewProjectWithDongsIsSavedAndLoaded()
        {
            var repo = new ProjectRepository();
            var saved = SaveNewProject(repo, "신규 현장");

            // The project is read again from the database, so every value checked below has gone
            // through storage and not just the in-memory model.
            var p = repo.LoadProject(saved.ProjectId);

            Assert.Equal("신규 현장", p.ProjectName);
            Assert.Equal("001", p.PermitNumber);
            Assert.Equal("10.50", p.TotalArea);
            Assert.Equal("철근콘크리트조", p.MainStructure);
            Assert.Equal(2, p.SupervisionTypeId);
            Assert.Equal(new DateTime(2024, 1, 2), p.PermitDate);
            Assert.Equal(new DateTime(2025, 3, 31), p.PlannedCompletionDate);
            // Both end days are counted: a period whose end is nine days after its start gives ten
            // days.
            Assert.Equal("10 일간", p.ContractPeriodDaysFormatted);
            Assert.Equal(2, p.DongCount);
            // Status was never set on the model, so "진행" is the value a new project gets when it
            // is saved.
            Assert.Equal("진행", p.Status);
            // The dongs come back in the order they were saved.
            Assert.Equal(new[] { "101동", "102동" }, p.Dongs.Select(d => d.DongName));
            Assert.Equal(5, p.Dongs[0].GroundFloors);
            Assert.Equal(1, p.Dongs[0].BasementFloors);
            // Every dong row points at the new project, which was filled in by the loop in
            // SaveNewProject.
            Assert.All(p.Dongs, d => Assert.Equal(saved.ProjectId, d.ProjectId));
        }

        // 수정은 같은 행을 고치고, 삭제 표시된 동은 다시 불러오지 않으며, 삭제된 프로젝트는 목록에서 빠진다.
        [Fact]
        public void EditUpdatesInPlaceAndSoftDeletesHide()
        {
            var repo = new ProjectRepository();
            int id = SaveNewProject(repo, "수정 전").ProjectId;

            var p = repo.LoadProject(id);
            p.ProjectName = "수정 후";
            p.Dongs[0].DongName = "101동(변경)";
            // Marking the dong with IsDeleted = 1 and saving the list is all RemoveDong needs. The
            // row stays stored but LoadProject must not return it.
            p.Dongs[1].IsDeleted = 1;                       // RemoveDong
            repo.SaveDongList(id, p.Dongs);
            p.DongCount = 1;
            // Saving a loaded project returns its existing id, so the save updated the row instead
            // of inserting a new one.
            Assert.Equal(id, repo.SaveProject(p));

            var reloaded = repo.LoadProject(id);
            Assert.Equal("수정 후", reloaded.ProjectName);
            Assert.Equal(1, reloaded.DongCount);
            var dong = Assert.Single(reloaded.Dongs);
            Assert.Equal("101동(변경)", dong.DongName);
            // The predicate must match exactly one entry, so the edit did not leave a second row
            // in the list.
            Assert.Single(repo.LoadProjectList(), x => x.ProjectId == id);

            // A project is deleted by setting IsDeleted and saving it. LoadProjectList must then
            // leave it out.
            reloaded.IsDeleted = 1;                         // DeleteProject
            repo.SaveProject(reloaded);
            Assert.DoesNotContain(repo.LoadProjectList(), x => x.ProjectId == id);
        }

        // 상태가 진행 <-> 종료로 바뀌어 목록에 보이고, 없는 프로젝트는 false.
        [Fact]
        public void StatusSwitchesAndUnknownProjectFails()
        {
            var repo = new ProjectRepository();
            // Only a name is given, so this project runs on the default values of every other
            // field.
            int id = repo.SaveProject(new ProjectModel { ProjectName = "상태 현장" });

            // UpdateProjectStatus returns true when it finds the project. The list shows the new
            // status straight away, and it can be switched back.
            Assert.True(repo.UpdateProjectStatus(id, "종료"));
            Assert.Equal("종료", repo.LoadProjectList().Single(x => x.ProjectId == id).Status);
            Assert.True(repo.UpdateProjectStatus(id, "진행"));
            Assert.Equal("진행", repo.LoadProjectList().Single(x => x.ProjectId == id).Status);

            // An id of -1 matches no project, so the call returns false.
            Assert.False(repo.UpdateProjectStatus(-1, "종료"));
        }

        // SupervisorsViewModel.Save 순서: SaveSupervisor -> SaveAllDisciplineSupervisors, 다시 저장하면 같은 Id 를 고친다.
        [Fact]
        public void SupervisorAndDisciplineSupervisorsAreSavedAndUpdated()
        {
            // The project is saved first because both supervisor stores take its id.
            int pid = new ProjectRepository().SaveProject(new ProjectModel { ProjectName = "감리자 현장" });
            var supDA = new SupervisorDataAccess();
            var discDA = new DisciplineSupervisorDataAccess();

            var sup = new SupervisorsModel { ProjectId = pid, SupervisorName = "가나건축사사무소", LicenseNumber = "L-1", ResponsiblePerson = "이감리",
                SupervisionStartDate = new DateTime(2024, 3, 1), SupervisionEndDate = new DateTime(2024, 12, 31) };
            var arch = new DisciplineSupervisorModel { DisciplineName = "건축", SupervisorName = "박건축", LicenseNumber = "A-1",
                SupervisionStartDate = new DateTime(2024, 3, 1), SupervisionEndDate = new DateTime(2024, 6, 30) };
            // The supervisor carries the project id twice, in its ProjectId and as the argument,
            // as SupervisorsViewModel.Save passes it.
            supDA.SaveSupervisor(sup, pid);
            discDA.SaveAllDisciplineSupervisors(new List<DisciplineSupervisorModel> { arch }, pid);
            int supId = sup.Id;
            // Both saves must have written a positive Id into their models. The second round below
            // depends on this to update instead of insert.
            Assert.True(supId > 0 && arch.Id > 0);

            sup.SupervisorName = "가나건축사사무소(변경)";
            arch.SupervisorName = "최건축";
            // The models now have Ids, so this second round must change the existing rows and not
            // add new ones.
            supDA.SaveSupervisor(sup, pid);
            discDA.SaveAllDisciplineSupervisors(new List<DisciplineSupervisorModel> { arch }, pid);

            var loaded = supDA.GetSupervisorByProjectId(pid);
            // The id is unchanged, and ResponsiblePerson and the end date, which were not edited,
            // survived the update.
            Assert.Equal(supId, loaded.Id);
            Assert.Equal("가나건축사사무소(변경)", loaded.SupervisorName);
            Assert.Equal("이감리", loaded.ResponsiblePerson);
            Assert.Equal(new DateTime(2024, 12, 31), loaded.SupervisionEndDate);
            var d = Assert.Single(discDA.GetDisciplineSupervisorsByProjectId(pid));
            // One tuple comparison checks that the id, the edited name and the unchanged licence
            // number all match.
            Assert.Equal((arch.Id, "최건축", "A-1"), (d.Id, d.SupervisorName, d.LicenseNumber));
            Assert.Equal(new DateTime(2024, 6, 30), d.SupervisionEndDate);
        }

        // 추가 후 삭제한 새 행은 넣지 않고, 삭제 표시는 저장되어 빠지며, 전체 삭제는 프로젝트의 모든 행을 숨긴다.
        [Fact]
        public void SoftDeletesLeaveDeletedRowsOut()
        {
            var repo = new ProjectRepository();
            int pid = repo.SaveProject(new ProjectModel { ProjectName = "감리자 삭제 현장" });
            var supDA = new SupervisorDataAccess();
            var discDA = new DisciplineSupervisorDataAccess();

            // This supervisor has no ProjectId of its own; it is tied to the project only through
            // the pid argument.
            var sup = new SupervisorsModel { SupervisorName = "감리자" };
            supDA.SaveSupervisor(sup, pid);
            var keep = new DisciplineSupervisorModel { DisciplineName = "건축", SupervisorName = "갑" };
            var drop = new DisciplineSupervisorModel { DisciplineName = "전기", SupervisorName = "을" };
            var neverSaved = new DisciplineSupervisorModel { DisciplineName = "기계", SupervisorName = "병", IsDeleted = true };
            // neverSaved is new and already marked deleted, so it is skipped. Its Id stays 0 and
            // only two rows exist for the project.
            discDA.SaveAllDisciplineSupervisors(new List<DisciplineSupervisorModel> { keep, drop, neverSaved }, pid);
            Assert.Equal(0, neverSaved.Id);
            Assert.Equal(2, discDA.GetDisciplineSupervisorsByProjectId(pid).Count);

            drop.IsDeleted = true;
            // drop now has an Id and IsDeleted set, so the save stores the deletion.
            // ProjectRepository.GetDisciplineSupervisors then sees only keep, so both readers
            // agree about soft deletes.
            discDA.SaveAllDisciplineSupervisors(new List<DisciplineSupervisorModel> { keep, drop }, pid);
            Assert.Equal(keep.Id, Assert.Single(repo.GetDisciplineSupervisors(pid)).Id);

            // SupervisorsViewModel.Delete 순서
            supDA.SoftDeleteSupervisor(sup.Id);
            // The supervisor is deleted by its Id and the discipline rows by the project id.
            // Afterwards the supervisor lookup returns null and the discipline list is empty.
            discDA.SoftDeleteByProjectId(pid);
            Assert.Null(supDA.GetSupervisorByProjectId(pid));
            Assert.Empty(repo.GetDisciplineSupervisors(pid));
        }

        // BuilderManagerViewModel.Save(SaveContractor -> 관리자마다 SaveDisciplineManager)와 LoadContractors 의 읽기.
        [Fact]
        public void ContractorAndManagersAreSavedAndReadBackWithRightIds()
        {
            int pid = new ProjectRepository().SaveProject(new ProjectModel { ProjectName = "시공자 현장" });
            var repo = new ContractorRepository(null);

            var contractor = new ContractorModel { ProjectId = pid, ContractorName = "다라건설", RegistrationNumber = "R-7", ResponsiblePerson = "정시공",
                InspectionStartDate = new DateTime(2024, 4, 1), InspectionEndDate = new DateTime(2024, 9, 30) };
            // SaveContractor must fill contractor.Id, because the manager below is linked to the
            // contractor through that value.
            repo.SaveContractor(contractor);
            var mgr = new ContractorManagerModel { ContractorId = contractor.Id, DisciplineName = "토목", ManagerName = "한관리", LicenseNumber = "M-1",
                ParticipationStartDate = new DateTime(2024, 4, 1), ParticipationEndDate = new DateTime(2024, 4, 30) };
            repo.SaveDisciplineManager(mgr);

            // 두 번째 저장은 같은 행을 고친다.
            contractor.ContractorName = "다라건설(주)";
            mgr.ManagerName = "한관리(변경)";
            repo.SaveContractor(contractor);
            // The second save of both models updates their rows. The reads below expect one
            // contractor and one manager with the original Ids.
            repo.SaveDisciplineManager(mgr);

            var c = Assert.Single(repo.GetContractorsByProject(pid));
            Assert.Equal((contractor.Id, pid, "다라건설(주)", "R-7", "정시공"), (c.Id, c.ProjectId, c.ContractorName, c.RegistrationNumber, c.ResponsiblePerson));
            Assert.Equal(new DateTime(2024, 9, 30), c.InspectionEndDate);
            var m = Assert.Single(repo.GetDisciplineManagers(c.Id));
            Assert.Equal((mgr.Id, contractor.Id, "토목", "한관리(변경)", "M-1"), (m.Id, m.ContractorId, m.DisciplineName, m.ManagerName, m.LicenseNumber));
            // DurationDays covers the participation period counted from its first to its last day
            // inclusive. Here that is a thirty-day month, so the value is 30.
            Assert.Equal(30, m.DurationDays);
        }

        // 관리자 하나만 지우면 그 행만 빠지고, 시공자 삭제는 그 관리자들도 숨긴다.
        [Fact]
        public void SoftDeletesHideManagerAndContractorWithItsManagers()
        {
            int pid = new ProjectRepository().SaveProject(new ProjectModel { ProjectName = "시공자 삭제 현장" });
            var repo = new ContractorRepository(null);
            var contractor = new ContractorModel { ProjectId = pid, ContractorName = "마바건설" };
            repo.SaveContractor(contractor);
            var a = new ContractorManagerModel { ContractorId = contractor.Id, DisciplineName = "건축", ManagerName = "갑" };
            var b = new ContractorManagerModel { ContractorId = contractor.Id, DisciplineName = "설비", ManagerName = "을" };
            repo.SaveDisciplineManager(a);
            repo.SaveDisciplineManager(b);

            // Only manager b is soft-deleted, so a is the only one still returned for the
            // contractor.
            repo.SoftDeleteDisciplineManager(b.Id);
            Assert.Equal(a.Id, Assert.Single(repo.GetDisciplineManagers(contractor.Id)).Id);

            // Soft-deleting the contractor hides it from the project list and also hides its
            // remaining manager a, even though a was never deleted on its own.
            repo.SoftDeleteContractor(contractor.Id);
            Assert.Empty(repo.GetContractorsByProject(pid));
            Assert.Empty(repo.GetDisciplineManagers(contractor.Id));
        }
    }
}
