/*
 * Reads, saves and soft-deletes a project's supervisor record in a SQLite Supervisors table. Each
 * method opens its own connection from the connection string fixed in the constructor, runs one
 * parameterised command and disposes it, so calls share no state besides that string. A lookup
 * ignores rows flagged as deleted. Saving inserts or updates depending on the model's Id, and
 * after an insert it writes the new row id back into the model. Dates are converted through
 * DatabaseHelper in both directions.
 */
using Chicklist.Models;
using Microsoft.Data.Sqlite;
using System;

namespace Chicklist.Data
{
    public class SupervisorDataAccess
    {
        /// <summary>
        /// Set once in the constructor and used by every method to open a fresh connection.
        /// </summary>
        private readonly string ConnectionString;

        /// <summary>
        /// A null or empty argument, or one containing "=checklist.db;" (for example "Data
        /// Source=checklist.db;"), is replaced by DatabaseHelper.Instance.ConnectionString. Any
        /// other string is used as given.
        /// </summary>
        public SupervisorDataAccess(string connectionString = null)
        {
            if (string.IsNullOrEmpty(connectionString) || connectionString.Contains("=checklist.db;"))
            {
                ConnectionString = DatabaseHelper.Instance.ConnectionString;
            }
            else
            {
                ConnectionString = connectionString;
            }
        }

        // Получение супервизора по ProjectId
        public SupervisorsModel GetSupervisorByProjectId(int projectId)
        {
            // Stays null when no active row matches.
            SupervisorsModel supervisor = null;
            // LIMIT 1 without ORDER BY means that if a project has several non-deleted rows, which
            // one is returned is not specified.
            string query = @"SELECT Id, ProjectId, SupervisorName, LicenseNumber, ResponsiblePerson,
                                    SupervisionStartDate, SupervisionEndDate, IsDeleted
                             FROM Supervisors WHERE ProjectId = @ProjectId AND IsDeleted = 0 LIMIT 1";

            try
            {
                using (SqliteConnection conn = new SqliteConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@ProjectId", projectId);
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first row is read.
                            if (reader.Read())
                            {
                                // NULL text columns become empty strings. IsDeleted is selected
                                // but not copied into the model.
                                supervisor = new SupervisorsModel
                                {
                                    Id = reader.GetInt32(reader.GetOrdinal("Id")),
                                    ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                                    SupervisorName = reader.IsDBNull(reader.GetOrdinal("SupervisorName")) ? string.Empty : reader.GetString(reader.GetOrdinal("SupervisorName")),
                                    LicenseNumber = reader.IsDBNull(reader.GetOrdinal("LicenseNumber")) ? string.Empty : reader.GetString(reader.GetOrdinal("LicenseNumber")),
                                    ResponsiblePerson = reader.IsDBNull(reader.GetOrdinal("ResponsiblePerson")) ? string.Empty : reader.GetString(reader.GetOrdinal("ResponsiblePerson")),
                                    SupervisionStartDate = DatabaseHelper.GetDateValue(reader["SupervisionStartDate"]),
                                    SupervisionEndDate = DatabaseHelper.GetDateValue(reader["SupervisionEndDate"])
                                };
                            }
                        }
                    }
                }
            }
            catch (Exception) { throw; }

            // Null tells the caller the project has no active supervisor.
            return supervisor;
        }

        // Сохранение/обновление супервизора
        public void SaveSupervisor(SupervisorsModel supervisor, int projectId)
        {
            // A null model is ignored silently rather than raising an error.
            if (supervisor == null) return;

            // Both dates are converted once before branching, so insert and update bind identical
            // values.
            object startValue = DatabaseHelper.SetDateValue(supervisor.SupervisionStartDate);
            object endValue = DatabaseHelper.SetDateValue(supervisor.SupervisionEndDate);

            try
            {
                using (SqliteConnection conn = new SqliteConnection(ConnectionString))
                {
                    conn.Open();
                    // A positive Id marks a row that already exists. Zero or a negative Id leads
                    // to an insert.
                    if (supervisor.Id > 0)
                    {
                        // Matching on ProjectId as well means an Id belonging to another project
                        // updates nothing, and zero affected rows is not reported. IsDeleted is
                        // left untouched, so a soft-deleted row can be edited but stays hidden
                        // from lookups.
                        string updateQuery = @"
                        UPDATE Supervisors
                        SET
                            SupervisorName = @Name,
                            LicenseNumber = @License,
                            ResponsiblePerson = @Responsible,
                            SupervisionStartDate = @StartDate,
                            SupervisionEndDate = @EndDate
                        WHERE Id = @Id
                          AND ProjectId = @ProjectId;
                        ";

                        using (SqliteCommand cmd = new SqliteCommand(updateQuery, conn))
                        {
                            cmd.Parameters.AddWithValue("@Id", supervisor.Id);
                            // A null name is stored as an empty string, while a null license or
                            // responsible person is stored as NULL. The reader maps both back to
                            // empty strings.
                            cmd.Parameters.AddWithValue("@Name", supervisor.SupervisorName ?? string.Empty);
                            cmd.Parameters.AddWithValue("@License", supervisor.LicenseNumber ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@Responsible", supervisor.ResponsiblePerson ?? (object)DBNull.Value);
                            cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = startValue;
                            cmd.Parameters.Add("@EndDate", SqliteType.Text).Value = endValue;
                            cmd.Parameters.AddWithValue("@ProjectId", projectId);

                            cmd.ExecuteNonQuery();
                        }
                    }
                    else
                    {
                        // INSERT returns no rows, so ExecuteScalar yields the value of the
                        // following SELECT. last_insert_rowid() is per connection, which is why
                        // both statements run in one command on the same connection.
                        string insertQuery = @"
                        INSERT INTO Supervisors
                        (ProjectId, SupervisorName, LicenseNumber, ResponsiblePerson, SupervisionStartDate, SupervisionEndDate, IsDeleted)
                        VALUES
                        (@ProjectId, @Name, @License, @Responsible, @StartDate, @EndDate, 0);
                        SELECT last_insert_rowid();
                        ";

                        using (SqliteCommand cmd = new SqliteCommand(insertQuery, conn))
                        {
                            cmd.Parameters.AddWithValue("@ProjectId", projectId);
                            cmd.Parameters.AddWithValue("@Name", supervisor.SupervisorName ?? string.Empty);
                            cmd.Parameters.AddWithValue("@License", supervisor.LicenseNumber ?? (object)DBNull.Value);
                            cmd.Parameters.AddWithValue("@Responsible", supervisor.ResponsiblePerson ?? (object)DBNull.Value);
                            cmd.Parameters.Add("@StartDate", SqliteType.Text).Value = startValue;
                            cmd.Parameters.Add("@EndDate", SqliteType.Text).Value = endValue;

                            // Storing the new id means a second save of the same model updates the
                            // row instead of inserting a duplicate. Convert.ToInt32 throws
                            // OverflowException if the rowid exceeds int.MaxValue.
                            supervisor.Id = Convert.ToInt32(cmd.ExecuteScalar());
                        }
                    }
                }
            }
            catch (Exception) { throw; }
        }

        // Soft-delete супервизора
        public void SoftDeleteSupervisor(int supervisorId)
        {
            // The row is only flagged, and it then disappears from GetSupervisorByProjectId. An
            // unknown id changes nothing and raises no error.
            string query = "UPDATE Supervisors SET IsDeleted = 1 WHERE Id = @Id";

            try
            {
                using (SqliteConnection conn = new SqliteConnection(ConnectionString))
                {
                    conn.Open();
                    using (SqliteCommand cmd = new SqliteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@Id", supervisorId);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception) { throw; }
        }
    }
}
