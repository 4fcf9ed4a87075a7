/*
 * Writes checklist step records to the CLStep table in SQLite; nothing here reads them back. Each
 * public method opens its own connection, builds one parameterized statement and runs it, so calls
 * share only the connection string chosen at construction. Insert and update both pass the shared
 * column values through BindParameters, which also stamps ModifiedDate. Delete is a soft delete
 * that flips IsDeleted and leaves the row in the table.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Windows;
using Chicklist.Models;
using Microsoft.Data.Sqlite;

namespace Chicklist.Data
{
    public class CLStepInputRepository
    {
        private readonly string _connectionString;
        public CLStepInputRepository(string connectionString = null)
        {
            // A null or empty argument, or one containing the text "=checklist.db;", is replaced
            // by the helper's shared connection string; any other string is used as given.
            _connectionString = string.IsNullOrEmpty(connectionString) || connectionString.Contains("=checklist.db;")
                ? DatabaseHelper.Instance.ConnectionString
                : connectionString;
        }

        // 插入新的記錄流程
        public void InsertCLStep(CLStep step)
        {
            // A null step is ignored silently rather than raising an error.
            if (step == null) return;

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // IsDeleted is written as a literal 0, so a new row always starts visible; CLStepId is
            // not in the column list.
            string sql = @"
                INSERT INTO CLStep 
                (ProjectId, SupervisionTypeId, StageId, WorkTypeId, ChecklistItemStepId, 
                 DocumentNumber, IssuedDate, PeriodStart, PeriodEnd, IsCompliant, ActionRequired,
                 ChiefSupervisorSign, ArchitectAssistantSign, IsDeleted, CreatedDate, ModifiedDate,
                 DocumentSeq, Category, DisciplineSupervisorId)
                VALUES
                (@ProjectId, @SupervisionTypeId, @StageId, @WorkTypeId, @ChecklistItemStepId,
                 @DocumentNumber, @IssuedDate, @PeriodStart, @PeriodEnd, @IsCompliant, @ActionRequired,
                 @ChiefSupervisorSign, @ArchitectAssistantSign, 0, @CreatedDate, @ModifiedDate,
                 @DocumentSeq, @Category, @DisciplineSupervisorId);";

            using var cmd = new SqliteCommand(sql, conn);
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            BindParameters(cmd, step, currentTime);
            // BindParameters does not add @CreatedDate, so it is added here: a step that already
            // carries a CreatedDate keeps it, otherwise it gets the same timestamp as
            // ModifiedDate.
            cmd.Parameters.AddWithValue("@CreatedDate", step.CreatedDate ?? currentTime);

            cmd.ExecuteNonQuery();
        }

        public void UpdateCLStep(CLStep step)
        {
            // A step without a positive id has no row to match, so the call returns without
            // touching the database.
            if (step == null || step.CLStepId <= 0) return;

            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // ProjectId and CreatedDate are not in the SET list, so an update never moves a step
            // to another project or changes its creation time; the IsDeleted = 0 filter makes an
            // update to a soft-deleted step affect no rows.
            string sql = @"
                UPDATE CLStep SET
                    SupervisionTypeId = @SupervisionTypeId,
                    StageId = @StageId,
                    WorkTypeId = @WorkTypeId,
                    ChecklistItemStepId = @ChecklistItemStepId,
                    DocumentNumber = @DocumentNumber,
                    IssuedDate = @IssuedDate,
                    PeriodStart = @PeriodStart,
                    PeriodEnd = @PeriodEnd,
                    IsCompliant = @IsCompliant,
                    ActionRequired = @ActionRequired,
                    ChiefSupervisorSign = @ChiefSupervisorSign,
                    ArchitectAssistantSign = @ArchitectAssistantSign,
                    ModifiedDate = @ModifiedDate,
                    DocumentSeq = @DocumentSeq,
                    Category = @Category,
                    DisciplineSupervisorId = @DisciplineSupervisorId
                WHERE CLStepId = @CLStepId AND IsDeleted = 0;";

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@CLStepId", step.CLStepId);
            string currentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            BindParameters(cmd, step, currentTime);
            cmd.ExecuteNonQuery();
        }

        public void DeleteCLStep(int clStepId)
        {
            using var conn = new SqliteConnection(_connectionString);
            conn.Open();

            // There is no IsDeleted filter, so deleting an already deleted step just refreshes its
            // ModifiedDate, and an unknown id updates nothing without error.
            string sql = @"UPDATE CLStep SET IsDeleted = 1, ModifiedDate = @ModifiedDate WHERE CLStepId = @CLStepId;";

            using var cmd = new SqliteCommand(sql, conn);
            cmd.Parameters.AddWithValue("@CLStepId", clStepId);
            cmd.Parameters.AddWithValue("@ModifiedDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            cmd.ExecuteNonQuery();
        }

        private void BindParameters(SqliteCommand cmd, CLStep step, string currentTime)
        {
            cmd.Parameters.AddWithValue("@ProjectId", step.ProjectId);
            cmd.Parameters.AddWithValue("@SupervisionTypeId", step.SupervisionTypeId);
            cmd.Parameters.AddWithValue("@StageId", step.StageId);
            cmd.Parameters.AddWithValue("@WorkTypeId", step.WorkTypeId);
            cmd.Parameters.AddWithValue("@ChecklistItemStepId", step.ChecklistItemStepId);
            cmd.Parameters.AddWithValue("@DocumentNumber", step.DocumentNumber ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@IssuedDate", step.IssuedDate ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@PeriodStart", step.PeriodStart ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@PeriodEnd", step.PeriodEnd ?? (object)DBNull.Value);
            cmd.Parameters.AddWithValue("@IsCompliant", step.IsCompliant);
            cmd.Parameters.AddWithValue("@ActionRequired", step.ActionRequired ?? String.Empty);
            cmd.Parameters.AddWithValue("@ChiefSupervisorSign", step.ChiefSupervisorSign ?? String.Empty);
            cmd.Parameters.AddWithValue("@ArchitectAssistantSign", step.ArchitectAssistantSign ?? String.Empty);
            // ModifiedDate is local time in yyyy-MM-dd HH:mm:ss form, whose fixed width makes text
            // order match time order.
            cmd.Parameters.AddWithValue("@ModifiedDate", currentTime);
            cmd.Parameters.AddWithValue("@DocumentSeq", step.DocumentSeq);
            cmd.Parameters.AddWithValue("@Category", step.Category ?? String.Empty);
            cmd.Parameters.AddWithValue("@DisciplineSupervisorId", step.DisciplineSupervisorId);
        }
    }
}
