/*
 * Stores and loads construction projects and their buildings ("dongs") in a SQLite database, and
 * passes supervisor reads and writes on to two data-access helpers. Each public method opens its
 * own short-lived connection from the shared connection string, so calls do not depend on one
 * another or on any shared open state. SaveProject and SaveDongList choose insert or update by
 * whether the model's id is zero, and on insert they write the new row id back into the model. A
 * new project is usually saved first so that its id exists when its dongs are saved. Most failures
 * are rethrown to the caller; UpdateProjectStatus instead reports failure by returning false.
 */
using Chicklist.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Data.Common;

namespace Chicklist.Data
{
    /// <summary>
    /// Repository for the Projects and DongInfo tables. It holds no open connection between calls,
    /// so every method makes its own connection.
    /// </summary>
    public class ProjectRepository
    {
        /// <summary>
        /// Read once in the constructor. Every method builds a new SqliteConnection from it.
        /// </summary>
        private readonly string _connectionString;

        /// <summary>
        /// Helper that GetMainSupervisor and SaveMainSupervisor pass their work to.
        /// </summary>
        private readonly SupervisorDataAccess _supervisorDataAccess;
        /// <summary>
        /// Helper behind the discipline-supervisor methods. Its results are filtered here before
        /// they are returned.
        /// </summary>
        private readonly DisciplineSupervisorDataAccess _disciplineDataAccess;
        
        public ProjectRepository()
        {
            // DatabaseHelper.Instance must already be usable when a repository is built, because
            // the connection string is copied here and never refreshed.
            _connectionString = DatabaseHelper.Instance.ConnectionString;

            // Both helpers are built with a null argument. This class only forwards calls to them.
            _supervisorDataAccess = new SupervisorDataAccess(null);
            _disciplineDataAccess = new DisciplineSupervisorDataAccess(null);
        }

        /// <summary>
        /// Inserts or updates one project row and returns its id. A model with ProjectId 0 is
        /// inserted. Any other id updates the row with that id, and if no such row exists, nothing
        /// is written and the id is still returned.
        /// </summary>
        public int SaveProject(ProjectModel project)
        {
            try
            {
                using SqliteConnection conn = new SqliteConnection(_connectionString);
                conn.Open();

                // Set on every save, so ModifiedDate always holds the date of the last save in
                // yyyy-MM-dd form, for example "2024-03-05". The insert branch also copies it to
                // CreatedDate.
                project.ModifiedDate = DateTime.Now.ToString("yyyy-MM-dd");

                if (project.ProjectId == 0)
                {
                    project.CreatedDate = project.ModifiedDate;
                    // A new project without a status gets this default text. A status the caller
                    // already set is kept as it is.
                    project.Status ??= "진행";

                    using SqliteCommand cmd = conn.CreateCommand();
                    // The INSERT and SELECT last_insert_rowid() run together on the same
                    // connection. ExecuteScalar returns the id from the SELECT.
                    cmd.CommandText = @"
                        INSERT INTO Projects
                        (ProjectName, PermitNumber, Location, ArchitecturalOwner, Architect,
                         ProjectScale, TotalArea, Floors, MainPurpose, SupervisionTypeId,
                         MainStructure, PermitDate, StartDate, PlannedCompletionDate,
                         ContractPeriodStart, ContractPeriodEnd, IsDeleted,
                         CreatedDate, ModifiedDate, DongCount, Status)
                        VALUES
                        (@ProjectName, @PermitNumber, @Location, @ArchitecturalOwner, @Architect,
                         @ProjectScale, @TotalArea, @Floors, @MainPurpose, @SupervisionTypeId,
                         @MainStructure, @PermitDate, @StartDate, @PlannedCompletionDate,
                         @ContractPeriodStart, @ContractPeriodEnd, @IsDeleted,
                         @CreatedDate, @ModifiedDate, @DongCount, @Status);

                        SELECT last_insert_rowid();
                    ";
                    SetProjectParameters(cmd, project);

                    // The new id is written back into the model, so saving the same object again
                    // takes the update branch. Convert.ToInt32 throws OverflowException if the row
                    // id is above int.MaxValue.
                    project.ProjectId = Convert.ToInt32(cmd.ExecuteScalar());
                }
                else
                {
                    using SqliteCommand cmd = conn.CreateCommand();
                    // Every column is overwritten, CreatedDate included. The model must therefore
                    // still carry the CreatedDate it was loaded with, or that value is replaced by
                    // whatever the model holds.
                    cmd.CommandText = @"
                        UPDATE Projects SET
                            ProjectName = @ProjectName,
                            PermitNumber = @PermitNumber,
                            Location = @Location,
                            ArchitecturalOwner = @ArchitecturalOwner,
                            Architect = @Architect,
                            ProjectScale = @ProjectScale,
                            TotalArea = @TotalArea,
                            Floors = @Floors,
                            MainPurpose = @MainPurpose,
                            SupervisionTypeId = @SupervisionTypeId,
                            MainStructure = @MainStructure,
                            PermitDate = @PermitDate,
                            StartDate = @StartDate,
                            PlannedCompletionDate = @PlannedCompletionDate,
                            ContractPeriodStart = @ContractPeriodStart,
                            ContractPeriodEnd = @ContractPeriodEnd,
                            IsDeleted = @IsDeleted,
                            CreatedDate = @CreatedDate,
                            ModifiedDate = @ModifiedDate,
                            DongCount = @DongCount,
                            Status = @Status
                        WHERE ProjectId = @ProjectId
                    ";
                    SetProjectParameters(cmd, project);
                    // @ProjectId is only needed by the update's WHERE clause, so it is added here
                    // and not in SetProjectParameters.
                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = project.ProjectId;

                    cmd.ExecuteNonQuery();
                }

                return project.ProjectId;
            }
            catch (Exception)
            {
                // A bare throw passes the exception on with its original stack trace. The using
                // declarations still dispose the command and connection.
                throw;
            }
        }

        /// <summary>
        /// Binds the parameters that the INSERT and the UPDATE share. Both SQL texts must use
        /// exactly these names.
        /// </summary>
        private void SetProjectParameters(SqliteCommand cmd, ProjectModel p)
        {
            // Null strings are stored as empty strings. A field saved as null therefore reads back
            // as "", not null.
            cmd.Parameters.Add("@ProjectName", SqliteType.Text).Value = p.ProjectName ?? "";
            cmd.Parameters.Add("@PermitNumber", SqliteType.Text).Value = p.PermitNumber ?? "";
            cmd.Parameters.Add("@Location", SqliteType.Text).Value = p.Location ?? "";
            cmd.Parameters.Add("@ArchitecturalOwner", SqliteType.Text).Value = p.ArchitecturalOwner ?? "";
            cmd.Parameters.Add("@Architect", SqliteType.Text).Value = p.Architect ?? "";
            cmd.Parameters.Add("@ProjectScale", SqliteType.Text).Value = p.ProjectScale ?? "";
            cmd.Parameters.Add("@TotalArea", SqliteType.Text).Value = p.TotalArea ?? "";
            cmd.Parameters.Add("@Floors", SqliteType.Text).Value = p.Floors ?? "";
            cmd.Parameters.Add("@MainPurpose", SqliteType.Text).Value = p.MainPurpose ?? "";
            cmd.Parameters.Add("@SupervisionTypeId", SqliteType.Integer).Value = p.SupervisionTypeId;
            cmd.Parameters.Add("@MainStructure", SqliteType.Text).Value = p.MainStructure ?? "";
            // Date fields go through DatabaseHelper.SetDateValue. LoadProject and LoadProjectList
            // read them back with DatabaseHelper.GetDateValue, so the two must stay matched.
            cmd.Parameters.Add("@PermitDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(p.PermitDate);
            cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(p.StartDate);
            cmd.Parameters.Add("@PlannedCompletionDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(p.PlannedCompletionDate);
            cmd.Parameters.Add("@ContractPeriodStart", SqliteType.Text).Value = DatabaseHelper.SetDateValue(p.ContractPeriodStart);
            cmd.Parameters.Add("@ContractPeriodEnd", SqliteType.Text).Value = DatabaseHelper.SetDateValue(p.ContractPeriodEnd);
            cmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = p.IsDeleted;
            cmd.Parameters.Add("@CreatedDate", SqliteType.Text).Value = p.CreatedDate ?? "";
            cmd.Parameters.Add("@ModifiedDate", SqliteType.Text).Value = p.ModifiedDate ?? "";
            cmd.Parameters.Add("@DongCount", SqliteType.Integer).Value = p.DongCount;
            cmd.Parameters.Add("@Status", SqliteType.Text).Value = p.Status ?? "";
        }

        /// <summary>
        /// Saves all given dongs for one project inside a single transaction. Each item with DongId
        /// 0 is inserted under projectId, and every other item is updated by its DongId.
        /// </summary>
        public void SaveDongList(int projectId, ObservableCollection<DongInfoModel> dongs)
        {
            try
            {
                using SqliteConnection conn = new SqliteConnection(_connectionString);
                conn.Open();

                using SqliteTransaction transaction = conn.BeginTransaction();

                // An empty collection runs no commands and commits an empty transaction.
                foreach (var dong in dongs)
                {
                    if (dong.DongId == 0)
                    {
                        using SqliteCommand cmd = conn.CreateCommand();
                        // Each command must be enlisted in the open transaction.
                        // Microsoft.Data.Sqlite rejects commands on a connection that has an
                        // uncommitted transaction unless they are enlisted.
                        cmd.Transaction = transaction;
                        cmd.CommandText = @"
                            INSERT INTO DongInfo
                            (ProjectId, DongName, BasementFloors, GroundFloors, Description, IsDeleted)
                            VALUES
                            (@ProjectId, @DongName, @BasementFloors, @GroundFloors, @Description, @IsDeleted);

                            SELECT last_insert_rowid();
                        ";
                        cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                        cmd.Parameters.Add("@DongName", SqliteType.Text).Value = dong.DongName ?? "";
                        cmd.Parameters.Add("@BasementFloors", SqliteType.Integer).Value = dong.BasementFloors;
                        cmd.Parameters.Add("@GroundFloors", SqliteType.Integer).Value = dong.GroundFloors;
                        cmd.Parameters.Add("@Description", SqliteType.Text).Value = dong.Description ?? "";
                        cmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = dong.IsDeleted;

                        // The generated id is stored back on the item, so a later SaveDongList
                        // call on the same collection updates this row rather than inserting it
                        // again.
                        dong.DongId = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    else
                    {
                        using SqliteCommand cmd = conn.CreateCommand();
                        cmd.Transaction = transaction;
                        // The update leaves ProjectId unchanged, so a dong stays with the project
                        // it was first inserted under. Removing a dong is done by saving it with
                        // IsDeleted set, not by deleting the row.
                        cmd.CommandText = @"
                            UPDATE DongInfo SET
                                DongName = @DongName,
                                BasementFloors = @BasementFloors,
                                GroundFloors = @GroundFloors,
                                Description = @Description,
                                IsDeleted = @IsDeleted
                            WHERE DongId = @DongId;
                        ";
                        cmd.Parameters.Add("@DongId", SqliteType.Integer).Value = dong.DongId;
                        cmd.Parameters.Add("@DongName", SqliteType.Text).Value = dong.DongName ?? "";
                        cmd.Parameters.Add("@BasementFloors", SqliteType.Integer).Value = dong.BasementFloors;
                        cmd.Parameters.Add("@GroundFloors", SqliteType.Integer).Value = dong.GroundFloors;
                        cmd.Parameters.Add("@Description", SqliteType.Text).Value = dong.Description ?? "";
                        cmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = dong.IsDeleted;

                        cmd.ExecuteNonQuery();
                    }
                }
                // Commits only after every item succeeds. If any command throws, the transaction
                // is disposed without a commit, and SQLite rolls back all rows from this call.
                transaction.Commit();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the project's dongs that are not flagged deleted, ordered by DongId, which is
        /// their insert order. A project with none gives an empty collection, not null.
        /// </summary>
        public ObservableCollection<DongInfoModel> LoadDongs(int projectId)
        {
            ObservableCollection<DongInfoModel> dongs = new ObservableCollection<DongInfoModel>();
            try
            {
                using SqliteConnection conn = new SqliteConnection(_connectionString);
                conn.Open();

                using SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    SELECT DongId, ProjectId, DongName, BasementFloors, GroundFloors, Description, IsDeleted
                    FROM DongInfo
                    WHERE ProjectId = @ProjectId AND IsDeleted = 0
                    ORDER BY DongId
                ";
                cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // Columns are read by position, so the order must match the SELECT list.
                    // GetString on DongName throws if that column is NULL, while a NULL
                    // Description becomes "".
                    dongs.Add(new DongInfoModel
                    {
                        DongId = reader.GetInt32(0),
                        ProjectId = reader.GetInt32(1),
                        DongName = reader.GetString(2),
                        BasementFloors = reader.GetInt32(3),
                        GroundFloors = reader.GetInt32(4),
                        Description = reader.IsDBNull(5) ? "" : reader.GetString(5),
                        IsDeleted = reader.GetInt32(6)
                    });
                }
            }
            catch (Exception)
            {
                throw;
            }
            return dongs;
        }


        /// <summary>
        /// Loads one project with its dongs, or returns null if no row has this id. IsDeleted is
        /// not filtered, so a soft-deleted project is still returned.
        /// </summary>
        public ProjectModel? LoadProject(int projectId)
        {
            try
            {
                using SqliteConnection conn = new SqliteConnection(_connectionString);
                conn.Open();

                using SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = @"
                    SELECT *
                    FROM Projects
                    WHERE ProjectId = @ProjectId
                ";
                cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;


                using SqliteDataReader reader = cmd.ExecuteReader();
                if (!reader.Read()) return null;

                // Columns are read by name because the query uses SELECT *. A NULL text column
                // gives DBNull, whose ToString() is "", so text fields never come back null.
                return new ProjectModel
                {
                    ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                    ProjectName = reader["ProjectName"]?.ToString() ?? "",
                    PermitNumber = reader["PermitNumber"]?.ToString() ?? "",
                    Location = reader["Location"]?.ToString() ?? "",
                    ArchitecturalOwner = reader["ArchitecturalOwner"]?.ToString() ?? "",
                    Architect = reader["Architect"]?.ToString() ?? "",
                    ProjectScale = reader["ProjectScale"]?.ToString() ?? "",
                    TotalArea = reader["TotalArea"]?.ToString() ?? "",
                    Floors = reader["Floors"]?.ToString() ?? "",
                    MainPurpose = reader["MainPurpose"]?.ToString() ?? "",
                    SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId")) ? 0 : Convert.ToInt32(reader["SupervisionTypeId"]),
                    MainStructure = reader["MainStructure"]?.ToString() ?? "",
                    PermitDate = DatabaseHelper.GetDateValue(reader["PermitDate"]),
                    StartDate = DatabaseHelper.GetDateValue(reader["StartDate"]),
                    PlannedCompletionDate = DatabaseHelper.GetDateValue(reader["PlannedCompletionDate"]),
                    ContractPeriodStart = DatabaseHelper.GetDateValue(reader["ContractPeriodStart"]),
                    ContractPeriodEnd = DatabaseHelper.GetDateValue(reader["ContractPeriodEnd"]),
                    IsDeleted = Convert.ToInt32(reader["IsDeleted"]),
                    CreatedDate = reader["CreatedDate"]?.ToString() ?? "",
                    ModifiedDate = reader["ModifiedDate"]?.ToString() ?? "",
                    DongCount = Convert.ToInt32(reader["DongCount"]),
                    Status = reader["Status"]?.ToString() ?? "",
                    Dongs = LoadDongs(projectId)
                };
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns non-deleted projects, newest id first. Only the listed columns are read, so
        /// IsDeleted, CreatedDate, ModifiedDate and Dongs keep ProjectModel's defaults. Reload an
        /// item with LoadProject before passing it to SaveProject.
        /// </summary>
        public ObservableCollection<ProjectModel> LoadProjectList()
        {
            ObservableCollection<ProjectModel> list = new ObservableCollection<ProjectModel>();
            try
            {
                using SqliteConnection conn = new SqliteConnection(_connectionString);
                conn.Open();
                using SqliteCommand cmd = conn.CreateCommand();
                // The SELECT list must contain every column the mapping below reads by name. A
                // missing column makes the indexer throw.
                cmd.CommandText = @"
            SELECT ProjectId, ProjectName, PermitNumber, Location, 
                   ArchitecturalOwner, Architect, 
                   MainPurpose, ProjectScale, TotalArea, Floors, MainStructure,
                   PermitDate, StartDate, PlannedCompletionDate, 
                   ContractPeriodStart, ContractPeriodEnd,
                   Status, DongCount, SupervisionTypeId
            FROM Projects
            WHERE IsDeleted = 0
            ORDER BY ProjectId DESC
        ";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    list.Add(new ProjectModel
                    {
                        ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                        ProjectName = reader["ProjectName"]?.ToString() ?? "",
                        PermitNumber = reader["PermitNumber"]?.ToString() ?? "",
                        ArchitecturalOwner = reader["ArchitecturalOwner"]?.ToString() ?? "",
                        Architect = reader["Architect"]?.ToString() ?? "",
                        Location = reader["Location"]?.ToString() ?? "",
                        MainPurpose = reader["MainPurpose"]?.ToString() ?? "",
                        ProjectScale = reader["ProjectScale"]?.ToString() ?? "",
                        TotalArea = reader["TotalArea"]?.ToString() ?? "",
                        Floors = reader["Floors"]?.ToString() ?? "",
                        MainStructure = reader["MainStructure"]?.ToString() ?? "",
                        PermitDate = DatabaseHelper.GetDateValue(reader["PermitDate"]),
                        StartDate = DatabaseHelper.GetDateValue(reader["StartDate"]),
                        PlannedCompletionDate = DatabaseHelper.GetDateValue(reader["PlannedCompletionDate"]),
                        ContractPeriodStart = DatabaseHelper.GetDateValue(reader["ContractPeriodStart"]),
                        ContractPeriodEnd = DatabaseHelper.GetDateValue(reader["ContractPeriodEnd"]),
                        Status = reader["Status"]?.ToString() ?? "",
                        DongCount = Convert.ToInt32(reader["DongCount"]),
                        SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId")) ? 0 : Convert.ToInt32(reader["SupervisionTypeId"])

                    });
                }
            }
            catch (Exception)
            {
                throw;
            }
            return list;
        }

        /// <summary>
        /// Returns the supervision types that are not flagged deleted, ordered by Id, as id/name
        /// pairs. An empty table gives an empty list.
        /// </summary>
        public List<LookupItemModel> LoadSupervisionTypeLookups()
        {
            var list = new List<LookupItemModel>();
            
            using (var conn = new SqliteConnection(_connectionString))
            {
                
                try
                {
                    conn.Open();

                    string sql = "SELECT Id, SupervisionType FROM SupervisionType WHERE IsDeleted = 0 ORDER BY Id";

                 
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;

                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Both columns are read with typed getters, so a NULL Id or
                            // SupervisionType throws during the read.
                            list.Add(new LookupItemModel
                            {
                                Id = reader.GetInt32(0),
                                Name = reader.GetString(1)
                            });
                        }
                    }
                }
                catch (SqliteException ex)
                {
                    // SQLite errors are rethrown as a plain Exception with a localized prefix plus
                    // the SQLite message. Callers cannot catch SqliteException from this method.
                    throw new Exception("감리구분 목록 로드 중 DB 오류 발생: " + ex.Message);
                }
                catch (Exception)
                {
                    throw;
                }

                return list;
            }
        }

        /// <summary>
        /// Changes only Status and ModifiedDate. It returns true when a row with this id exists,
        /// deleted or not, and false when no row matches or any exception occurs.
        /// </summary>
        public bool UpdateProjectStatus(int projectId, string newStatus)
        {
            try
            {
                using SqliteConnection conn = new SqliteConnection(_connectionString);
                conn.Open();
                using SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = @"UPDATE Projects SET Status = @NewStatus, ModifiedDate = @ModifiedDate WHERE ProjectId = @ProjectId";

                cmd.Parameters.Add("@NewStatus", SqliteType.Text).Value = newStatus;
                cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                cmd.Parameters.Add("@ModifiedDate", SqliteType.Text).Value = DateTime.Now.ToString("yyyy-MM-dd");

                // ExecuteNonQuery returns the number of rows changed. Since ProjectId identifies
                // one row, the count is 1 on a match and 0 otherwise.
                return cmd.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                // This method does not rethrow. The error is written to the console and reported
                // to the caller only through the false return value.
                Console.WriteLine($"[DB Error] Failed to update project status for ID {projectId}. Error: {ex.Message}");
                return false;
            }
        }
        /// <summary>
        /// Passes straight through to the supervisor helper. Nothing is filtered or adapted here.
        /// </summary>
        public SupervisorsModel GetMainSupervisor(int projectId)
        {
       
            return _supervisorDataAccess.GetSupervisorByProjectId(projectId);
        }

        /// <summary>
        /// The project id is passed alongside the model, so the helper gets the project link from
        /// here and not from the model.
        /// </summary>
        public void SaveMainSupervisor(SupervisorsModel model, int projectId)
        {
            _supervisorDataAccess.SaveSupervisor(model, projectId);
        }

        public List<DisciplineSupervisorModel> GetDisciplineSupervisors(int projectId)
        {
           
            // The helper returns every record for the project, including ones flagged deleted.
            var allRecords = _disciplineDataAccess.GetDisciplineSupervisorsByProjectId(projectId);

         
            // Only records not flagged deleted are returned, filtered in memory. An empty result
            // gives an empty list.
            return allRecords.Where(d => !d.IsDeleted).ToList();
        }

        public void SaveAllDisciplineSupervisors(List<DisciplineSupervisorModel> models, int projectId)
        {
            // The whole list is handed to the helper in one call, together with the project id.
            _disciplineDataAccess.SaveAllDisciplineSupervisors(models, projectId);
        }
    }

}
