/*
 * Reads, saves and soft-deletes a project's discipline supervisor rows in a SQLite table. Each
 * call opens and disposes its own connection, using a connection string fixed when the object is
 * built. Reading returns all of a project's rows, deleted ones included, ordered by Id. Saving
 * runs in one transaction: models with a positive Id are updated, and the rest are inserted and
 * get their new row id written back, so saving the same list again updates those rows rather than
 * duplicating them. Deletion never removes rows; it sets IsDeleted to 1.
 */
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;
using Chicklist.Models;


namespace Chicklist.Data
{
    public class DisciplineSupervisorDataAccess
    {
        /// <summary>
        /// Set once in the constructor and read by every method to open a fresh connection.
        /// </summary>
        protected readonly string ConnectionString;

        public DisciplineSupervisorDataAccess(string? connectionString = null)
        {
            // A null or empty string, or one containing "=checklist.db;", falls back to the shared
            // DatabaseHelper string. For example, "Data Source=checklist.db;" is replaced, while
            // "Data Source=checklist.db" without the semicolon is kept as given.
            if (string.IsNullOrEmpty(connectionString) || connectionString.Contains("=checklist.db;"))
            {
                // 使用 DatabaseHelper 提供的通用 ConnectionString
                this.ConnectionString = DatabaseHelper.Instance.ConnectionString;
            }
            else
            {
                this.ConnectionString = connectionString;
            }
        }

        /// <summary>
        /// Returns an empty list when nothing matches. Soft-deleted rows are included, so callers
        /// filter on IsDeleted themselves.
        /// </summary>
        public List<DisciplineSupervisorModel> GetDisciplineSupervisorsByProjectId(int projectId)
        {
            var list = new List<DisciplineSupervisorModel>();

            const string sql = @"
SELECT
    Id,
    ProjectId,
    DisciplineName,
    SupervisorName,
    LicenseNumber,
    SupervisionStartDate,
    SupervisionEndDate,
    IsDeleted
FROM DisciplineSupervisors
WHERE ProjectId = @ProjectId
ORDER BY Id;
";

            using (var conn = new SqliteConnection(this.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                    using var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        // A NULL text column comes back as DBNull, whose ToString is empty, so the
                        // string fields are never null. IsDeleted is true only for the value 1;
                        // any other integer reads as false.
                        list.Add(new DisciplineSupervisorModel
                        {
                            Id = reader.GetInt32(reader.GetOrdinal("Id")),
                            ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                            DisciplineName = reader["DisciplineName"]?.ToString() ?? string.Empty,
                            SupervisorName = reader["SupervisorName"]?.ToString() ?? string.Empty,
                            LicenseNumber = reader["LicenseNumber"]?.ToString() ?? string.Empty,
                            SupervisionStartDate = DatabaseHelper.GetDateValue(reader["SupervisionStartDate"]),
                            SupervisionEndDate = DatabaseHelper.GetDateValue(reader["SupervisionEndDate"]),
                            IsDeleted = reader.GetInt32(reader.GetOrdinal("IsDeleted")) == 1
                        });
                    }

                    // Returning here still disposes the reader, command and connection on the way
                    // out.
                    return list;
                }
            }
        }

        /// <summary>
        /// Changes the passed models: each gets projectId, and each inserted one gets its new Id. A
        /// null or empty list returns without opening a connection.
        /// </summary>
        public void SaveAllDisciplineSupervisors(List<DisciplineSupervisorModel>? models, int projectId)
        {
            if (models == null || models.Count == 0)
                return;

            using (var conn = new SqliteConnection(this.ConnectionString))
            {
                conn.Open();
                // Every update and insert shares this transaction, so a failure anywhere leaves
                // the table unchanged.
                using (var tx = conn.BeginTransaction())
                {
                    try
                    {
                        const string updateSql = @"
UPDATE DisciplineSupervisors
SET
    DisciplineName = @DisciplineName,
    SupervisorName = @SupervisorName,
    LicenseNumber = @LicenseNumber,
    SupervisionStartDate = @StartDate,
    SupervisionEndDate = @EndDate,
    IsDeleted = @IsDeleted
WHERE Id = @Id
  AND ProjectId = @ProjectId;
";

                        // New rows always start with IsDeleted as 0. The trailing SELECT makes
                        // ExecuteScalar return the id SQLite just assigned.
                        const string insertSql = @"
INSERT INTO DisciplineSupervisors
(
    ProjectId,
    DisciplineName,
    SupervisorName,
    LicenseNumber,
    SupervisionStartDate,
    SupervisionEndDate,
    IsDeleted
)
VALUES
(
    @ProjectId,
    @DisciplineName,
    @SupervisorName,
    @LicenseNumber,
    @StartDate,
    @EndDate,
    0
);
SELECT last_insert_rowid();
";

                        // Both commands are built once and reused for every model; their
                        // parameters are cleared and added again on each pass.
                        using (var updateCmd = new SqliteCommand(updateSql, conn, tx))
                        using (var insertCmd = new SqliteCommand(insertSql, conn, tx))
                        {
                            foreach (var m in models)
                            {
                                // The projectId argument overrides whatever ProjectId the model
                                // carried.
                                m.ProjectId = projectId;

                                // An Id of zero or below means the model is not yet stored.
                                // Because the update also matches ProjectId, an Id that belongs to
                                // another project changes no row and raises no error.
                                if (m.Id > 0)
                                {
                                    // UPDATE
                                    updateCmd.Parameters.Clear();
                                    updateCmd.Parameters.Add("@DisciplineName", SqliteType.Text).Value = m.DisciplineName ?? string.Empty;
                                    updateCmd.Parameters.Add("@SupervisorName", SqliteType.Text).Value = m.SupervisorName ?? string.Empty;
                                    updateCmd.Parameters.Add("@LicenseNumber", SqliteType.Text).Value = m.LicenseNumber ?? string.Empty;
                                    updateCmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(m.SupervisionStartDate);
                                    updateCmd.Parameters.Add("@EndDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(m.SupervisionEndDate);
                                    // IsDeleted is written from the model, so a save can both
                                    // soft-delete a row and restore one.
                                    updateCmd.Parameters.Add("@IsDeleted", SqliteType.Integer).Value = m.IsDeleted ? 1 : 0;
                                    updateCmd.Parameters.Add("@Id", SqliteType.Integer).Value = m.Id;
                                    updateCmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;

                                    updateCmd.ExecuteNonQuery();
                                }
                                else
                                {
                                    // INSERT（軟刪除的新資料沒必要插入）
                                    if (m.IsDeleted)
                                        continue;

                                    insertCmd.Parameters.Clear();
                                    insertCmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                                    insertCmd.Parameters.Add("@DisciplineName", SqliteType.Text).Value = m.DisciplineName ?? string.Empty;
                                    insertCmd.Parameters.Add("@SupervisorName", SqliteType.Text).Value = m.SupervisorName ?? string.Empty;
                                    insertCmd.Parameters.Add("@LicenseNumber", SqliteType.Text).Value = m.LicenseNumber ?? string.Empty;
                                    insertCmd.Parameters.Add("@StartDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(m.SupervisionStartDate);
                                    insertCmd.Parameters.Add("@EndDate", SqliteType.Text).Value = DatabaseHelper.SetDateValue(m.SupervisionEndDate);

                                    // Storing the returned id turns the model into an update on
                                    // the next save; for example, a model with Id 0 that receives
                                    // 17 will next match WHERE Id = 17.
                                    m.Id = Convert.ToInt32(insertCmd.ExecuteScalar());
                                }
                            }

                            tx.Commit();
                        }
                    }
                    catch (Exception)
                    {
                        // Undoes every statement run so far, then rethrows the same exception so
                        // the caller still sees the failure.
                        tx.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Matches on Id alone, whatever the project. An unknown Id changes nothing and raises no
        /// error.
        /// </summary>
        public void DeleteDisciplineSupervisor(int id)
        {
            // 軟刪除
            using (var conn = new SqliteConnection(this.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqliteCommand("UPDATE DisciplineSupervisors SET IsDeleted = 1 WHERE Id = @Id", conn))
                {
                    cmd.Parameters.Add("@Id", SqliteType.Integer).Value = id;
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // 依專案軟刪除所有專業監造人員
        public void SoftDeleteByProjectId(int projectId)
        {
            // Flags every row of the project, including rows already deleted. A project with no
            // rows is a no-op.
            const string sql = @"
        UPDATE DisciplineSupervisors
        SET IsDeleted = 1
        WHERE ProjectId = @ProjectId;
    ";

            using (var conn = new SqliteConnection(this.ConnectionString))
            {
                conn.Open();
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.Add("@ProjectId", SqliteType.Integer).Value = projectId;
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
