/*
 * Checks that a project saved with ProjectRepository appears once in LoadProjectList with its
 * name, permit number and the status "진행", which it was never given. It also checks that the
 * database file named by the connection string exists on disk.
 */
using Chicklist.Data;
using Chicklist.Models;
using Xunit;

namespace Chicklist.Tests
{
    public class ProjectListTests
    {
        // 첫 시작에 스키마로 만든 데이터베이스에서, 저장한 프로젝트가 메인 창 목록에 나온다.
        [Fact]
        public void SavedProjectIsListedOnTheCreatedDatabase()
        {
            var repo = new ProjectRepository();
            int id = repo.SaveProject(new ProjectModel { ProjectName = "목록 시험 현장", PermitNumber = "001", SupervisionTypeId = 1 });

            Assert.True(File.Exists(DatabaseHelper.Instance.ConnectionString.Replace("Data Source=", "")));
            var listed = Assert.Single(repo.LoadProjectList(), p => p.ProjectId == id);
            Assert.Equal("목록 시험 현장", listed.ProjectName);
            Assert.Equal("001", listed.PermitNumber);
            Assert.Equal("진행", listed.Status);
        }
    }
}
