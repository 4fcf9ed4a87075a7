/*
 * Stores a project's contractors and each contractor's discipline managers in SQLite. Both tables
 * use an IsDeleted flag instead of removing rows, and the reads return only rows whose flag is 0.
 * The save methods insert when the model's Id is 0 and write the new rowid back into the model;
 * otherwise they update the row with that Id. Deleting a contractor also flags all of its managers
 * in one transaction, while a single manager can be flagged alone. Each call opens and disposes
 * its own connection.
 */
using System;
using Chicklist.Models;
using Microsoft.Data.Sqlite;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Chicklist.Data
{
    public class ContractorRepository
    {
        /// <summary>
        /// Chosen once in the constructor by the same rule as CLStepInputRepository: a null or
        /// empty string, or one containing "=checklist.db;", falls back to the helper's shared
        /// connection string. It is protected, so subclasses read the same value.
        /// </summary>
        protected readonly string ConnectionString;
        public ContractorRepository(string connectionString = null)
        {
            ConnectionString = string.IsNullOrEmpty(connectionString) || connectionString.Contains("=checklist.db;")
                ? DatabaseHelper.Instance.ConnectionString
                : connectionString;
        }

        // 主承攬人與專業主管相關
        public List<ContractorModel> GetContractorsByProject(int projectId)
        {
            var list = new List<ContractorModel>();
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            // With SELECT *, the ordinal reads below tie Id and ProjectId to the first two columns
            // of the Contractors table; the other fields are read by name.
            cmd.CommandText = "SELECT * FROM Contractors WHERE ProjectId=@pid AND IsDeleted=0";
            cmd.Parameters.AddWithValue("@pid", projectId);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                // A NULL text column comes back as DBNull, whose ToString gives an empty string,
                // so the names are never null. The dates pass through the helper's GetDateValue,
                // and IsDeleted is converted to an int.
                list.Add(new ContractorModel
                {
                    Id = reader.GetInt32(0),
                    ProjectId = reader.GetInt32(1),
                    ContractorName = reader["ContractorName"]?.ToString() ?? "",
                    RegistrationNumber = reader["RegistrationNumber"]?.ToString() ?? "",
                    ResponsiblePerson = reader["ResponsiblePerson"]?.ToString() ?? "",
                    InspectionStartDate = DatabaseHelper.GetDateValue(reader["InspectionStartDate"]),
                    InspectionEndDate = DatabaseHelper.GetDateValue(reader["InspectionEndDate"]),
                    IsDeleted = Convert.ToInt32(reader["IsDeleted"])
                });
            }
            return list;
        }

        public List<ContractorManagerModel> GetDisciplineManagers(int contractorId)
        {
            var list = new List<ContractorManagerModel>();
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            // Managers are filtered by contractor only, so those of a deleted contractor are
            // hidden because SoftDeleteContractor flags them too, not through a join. Id and
            // ContractorId are read from the first two columns.
            cmd.CommandText = "SELECT * FROM DisciplineManagers WHERE ContractorId=@cid AND IsDeleted=0";
            cmd.Parameters.AddWithValue("@cid", contractorId);
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                list.Add(new ContractorManagerModel
                {
                    Id = reader.GetInt32(0),
                    ContractorId = reader.GetInt32(1),
                    DisciplineName = reader["DisciplineName"]?.ToString() ?? "",
                    ManagerName = reader["ManagerName"]?.ToString() ?? "",
                    LicenseNumber = reader["LicenseNumber"]?.ToString() ?? "",
                    ParticipationStartDate = DatabaseHelper.GetDateValue(reader["ParticipationStartDate"]),
                    ParticipationEndDate = DatabaseHelper.GetDateValue(reader["ParticipationEndDate"]),
                    IsDeleted = Convert.ToInt32(reader["IsDeleted"])
                });
            }
            return list;
        }

        public void SaveContractor(ContractorModel contractor)
        {
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();
            using var cmd = conn.CreateCommand();
            cmd.Transaction = transaction;

            // Id 0 marks an unsaved contractor. The INSERT and SELECT last_insert_rowid() run as
            // one command, so ExecuteScalar returns the new row's id from the same connection.
            if (contractor.Id == 0)
            {
                cmd.CommandText = @"
                    INSERT INTO Contractors
                    (ProjectId, ContractorName, RegistrationNumber, ResponsiblePerson, InspectionStartDate, InspectionEndDate, IsDeleted)
                    VALUES (@pid, @name, @reg, @resp, @start, @end, @deleted);
                    SELECT last_insert_rowid();";
            }
            else
            {
                // The update leaves ProjectId unchanged and has no IsDeleted filter, so saving a
                // model with IsDeleted 0 restores a soft-deleted contractor.
                cmd.CommandText = @"
                    UPDATE Contractors SET
                        ContractorName=@name,
                        RegistrationNumber=@reg,
                        ResponsiblePerson=@resp,
                        InspectionStartDate=@start,
                        InspectionEndDate=@end,
                        IsDeleted=@deleted
                    WHERE Id=@id;";
                cmd.Parameters.AddWithValue("@id", contractor.Id);
            }

            cmd.Parameters.AddWithValue("@pid", contractor.ProjectId);
            cmd.Parameters.AddWithValue("@name", contractor.ContractorName ?? "");
            cmd.Parameters.AddWithValue("@reg", contractor.RegistrationNumber ?? "");
            cmd.Parameters.AddWithValue("@resp", contractor.ResponsiblePerson ?? "");
            cmd.Parameters.AddWithValue("@start", DatabaseHelper.SetDateValue(contractor.InspectionStartDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@end", DatabaseHelper.SetDateValue(contractor.InspectionEndDate) ?? DBNull.Value);
            // Any nonzero flag is stored as 1; for example, IsDeleted 2 is saved as 1.
            cmd.Parameters.AddWithValue("@deleted", (contractor.IsDeleted != 0) ? 1 : 0);

            if (contractor.Id == 0)
            {
                object? result = cmd.ExecuteScalar();
                // The new id is written back, so the caller's model is updated in place. A later
                // save of the same object then takes the update branch instead of inserting again.
                contractor.Id = result != null ? Convert.ToInt32(result) : 0;
            }
            else
            {
                cmd.ExecuteNonQuery();
            }

            // If a statement throws, the transaction is disposed without Commit and rolled back,
            // so no partial write is left.
            transaction.Commit();
        }

        public void SaveDisciplineManager(ContractorManagerModel manager)
        {
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();
            using var cmd = conn.CreateCommand();
            cmd.Transaction = transaction;

            // Follows the same rule as SaveContractor: Id 0 inserts the row and receives the new
            // rowid; otherwise the row with that Id is updated. An update does not change
            // ContractorId, and IsDeleted is stored as 0 or 1.
            if (manager.Id == 0)
            {
                cmd.CommandText = @"
                    INSERT INTO DisciplineManagers
                    (ContractorId, DisciplineName, ManagerName, LicenseNumber, ParticipationStartDate, ParticipationEndDate, IsDeleted)
                    VALUES (@cid, @disc, @name, @lic, @start, @end, @deleted);
                    SELECT last_insert_rowid();";
            }
            else
            {
                cmd.CommandText = @"
                    UPDATE DisciplineManagers SET
                        DisciplineName=@disc,
                        ManagerName=@name,
                        LicenseNumber=@lic,
                        ParticipationStartDate=@start,
                        ParticipationEndDate=@end,
                        IsDeleted=@deleted
                    WHERE Id=@id;";
                cmd.Parameters.AddWithValue("@id", manager.Id);
            }

            cmd.Parameters.AddWithValue("@cid", manager.ContractorId);
            cmd.Parameters.AddWithValue("@disc", manager.DisciplineName ?? "");
            cmd.Parameters.AddWithValue("@name", manager.ManagerName ?? "");
            cmd.Parameters.AddWithValue("@lic", manager.LicenseNumber ?? "");
            cmd.Parameters.AddWithValue("@start", DatabaseHelper.SetDateValue(manager.ParticipationStartDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@end", DatabaseHelper.SetDateValue(manager.ParticipationEndDate) ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@deleted", (manager.IsDeleted != 0) ? 1 : 0);

            if (manager.Id == 0)
            {
                object? result = cmd.ExecuteScalar();
                manager.Id = result != null ? Convert.ToInt32(result) : 0;
            }
            else
            {
                cmd.ExecuteNonQuery();
            }

            transaction.Commit();
        }

        public void SoftDeleteContractor(int contractorId)
        {
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var transaction = conn.BeginTransaction();
            using var cmd = conn.CreateCommand();
            cmd.Transaction = transaction;

            // The contractor and all of its managers are flagged inside one transaction, so either
            // both updates are committed or neither is. Neither statement filters on IsDeleted or
            // sets a modified date.
            cmd.CommandText = "UPDATE Contractors SET IsDeleted=1 WHERE Id=@id";
            cmd.Parameters.AddWithValue("@id", contractorId);
            cmd.ExecuteNonQuery();

            cmd.CommandText = "UPDATE DisciplineManagers SET IsDeleted=1 WHERE ContractorId=@cid";
            cmd.Parameters.AddWithValue("@cid", contractorId);
            cmd.ExecuteNonQuery();

            transaction.Commit();
        }

        public void SoftDeleteDisciplineManager(int managerId)
        {
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            // Flags only this manager, with one statement and no transaction; an unknown id
            // updates nothing and raises no error.
            cmd.CommandText = "UPDATE DisciplineManagers SET IsDeleted=1 WHERE Id=@id";
            cmd.Parameters.AddWithValue("@id", managerId);
            cmd.ExecuteNonQuery();
        }

    }
}
