/*
 * Reads and writes one settings row in a SQLite Setup table. Each public call opens its own
 * connection from ConnectionString, which the constructor fixes once. LoadSetup reads the row with
 * the lowest SetupId and fills in defaults for NULL columns. SaveSetup updates that row when the
 * model has a positive SetupId, or inserts a new one and writes the generated id back into the
 * model. AddCommonParameters binds the values both statements share. Any failure is rethrown as a
 * new Exception that wraps the original.
 */
using System;
using Microsoft.Data.Sqlite;
using Chicklist.Models;

namespace Chicklist.Data
{
    public class SetupRepository
    {
        /// <summary>
        /// Set only in the constructor, so every later LoadSetup and SaveSetup call uses the same
        /// database.
        /// </summary>
        public string ConnectionString { get; }

        public SetupRepository(string connectionString = null)
        {
            // A null or empty argument, or one containing the exact substring "=checklist.db;",
            // falls back to the shared DatabaseHelper string. For example, "Data
            // Source=checklist.db;" uses the helper's string, while "Data Source=checklist.db"
            // with no trailing semicolon is used as given.
            if (string.IsNullOrEmpty(connectionString)
                || connectionString.Contains("=checklist.db;"))
            {
                ConnectionString = DatabaseHelper.Instance.ConnectionString;
            }
            else
            {
                ConnectionString = connectionString;
            }
        }

        #region Load
        /// <summary>
        /// Returns null when the table has no rows. NULL columns come back as defaults: empty text,
        /// the fixed default font name for the six font fields, 1 for UseDocumentNumber, a null
        /// image, and null dates.
        /// </summary>
        public SetupModel LoadSetup()
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();

                using var cmd = conn.CreateCommand();
                // If several rows exist, only the lowest SetupId is ever read, so that row is the
                // one a later SaveSetup updates.
                cmd.CommandText = @"SELECT * FROM Setup ORDER BY SetupId LIMIT 1;";

                using var reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    // Four model properties (StepSupervisionLogFont, StepChecklistFont,
                    // TradeSupervisionLogFont, TradeChecklistFont) have different names from their
                    // FontName_ columns. SaveSetup maps the same pairs through @f2 to @f5.
                    return new SetupModel
                    {
                        SetupId = reader.GetInt32(reader.GetOrdinal(Columns.SetupId)),
                        SupervisorName = reader.IsDBNull(reader.GetOrdinal(Columns.SupervisorName)) ? "" : reader.GetString(reader.GetOrdinal(Columns.SupervisorName)),
                        LicenseNumber = reader.IsDBNull(reader.GetOrdinal(Columns.LicenseNumber)) ? "" : reader.GetString(reader.GetOrdinal(Columns.LicenseNumber)),
                        FontName_SummaryReport = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_SummaryReport)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_SummaryReport)),
                        StepSupervisionLogFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_StepSupervisionLog)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_StepSupervisionLog)),
                        StepChecklistFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_StepChecklist)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_StepChecklist)),
                        TradeSupervisionLogFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_TradeSupervisionLog)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_TradeSupervisionLog)),
                        TradeChecklistFont = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_TradeChecklist)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_TradeChecklist)),
                        FontName_DailySupervisionLog = reader.IsDBNull(reader.GetOrdinal(Columns.FontName_DailySupervisionLog)) ? "굴림" : reader.GetString(reader.GetOrdinal(Columns.FontName_DailySupervisionLog)),
                        UseDocumentNumber = reader.IsDBNull(reader.GetOrdinal(Columns.UseDocumentNumber)) ? 1 : reader.GetInt32(reader.GetOrdinal(Columns.UseDocumentNumber)),
                        DocumentNumberPrefix = reader.IsDBNull(reader.GetOrdinal(Columns.DocumentNumberPrefix)) ? "" : reader.GetString(reader.GetOrdinal(Columns.DocumentNumberPrefix)),
                        SignatureImage = reader.IsDBNull(reader.GetOrdinal(Columns.SignatureImage)) ? null : (byte[])reader[Columns.SignatureImage],
                        SignatureFileName = reader.IsDBNull(reader.GetOrdinal(Columns.SignatureFileName)) ? "" : reader.GetString(reader.GetOrdinal(Columns.SignatureFileName)),
                        SignatureImageUpdatedAt = !reader.IsDBNull(reader.GetOrdinal(Columns.SignatureImageUpdatedAt))
                            ? DatabaseHelper.GetDateValue(reader[Columns.SignatureImageUpdatedAt])
                            : (DateTime?)null,
                        CreatedAt = !reader.IsDBNull(reader.GetOrdinal(Columns.CreatedAt))
                            ? DatabaseHelper.GetDateValue(reader[Columns.CreatedAt])
                            : (DateTime?)null,
                        UpdatedAt = !reader.IsDBNull(reader.GetOrdinal(Columns.UpdatedAt))
                            ? DatabaseHelper.GetDateValue(reader[Columns.UpdatedAt])
                            : (DateTime?)null
                    };
                }
                return null;
            }
            catch (Exception ex)
            {
                // Errors from opening, reading or converting a column are all wrapped, and the
                // original stays in InnerException.
                throw new Exception("설정 로드 중 오류가 발생했습니다.", ex);
            }
        }
        #endregion

        #region Save
        /// <summary>
        /// Decides between UPDATE and INSERT by SetupId: 0 or negative inserts, positive updates.
        /// After an insert the model holds the new id, so saving the same object again updates that
        /// row instead of adding another.
        /// </summary>
        public void SaveSetup(SetupModel setup)
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();

                // Nothing is committed until the end of the method. If an exception occurs first,
                // the transaction is disposed without Commit, and Microsoft.Data.Sqlite rolls it
                // back.
                using var tx = conn.BeginTransaction();

                using var cmd = conn.CreateCommand();
                // Microsoft.Data.Sqlite rejects a command that runs on a connection with an open
                // transaction unless the command is enlisted in it.
                cmd.Transaction = tx;

                bool isEdit = setup.SetupId > 0;

                // Parameters can be added before CommandText, because they are bound only when the
                // command executes.
                AddCommonParameters(cmd, setup);

                if (isEdit)
                {
                    cmd.CommandText = @"
                        UPDATE Setup
                        SET
                            SupervisorName=@supervisor,
                            LicenseNumber=@license,
                            FontName_SummaryReport=@f1,
                            FontName_StepSupervisionLog=@f2,
                            FontName_StepChecklist=@f3,
                            FontName_TradeSupervisionLog=@f4,
                            FontName_TradeChecklist=@f5,
                            FontName_DailySupervisionLog=@f6,
                            UseDocumentNumber=@useDoc,
                            DocumentNumberPrefix=@prefix,
                            SignatureImage=@sigImage,
                            SignatureFileName=@sigFile,
                            SignatureImageUpdatedAt=@sigUpdated,
                            UpdatedAt=@updated
                        WHERE SetupId=@id;
                    ";
                    // Only the UPDATE uses @id. If no row has this id, the statement matches zero
                    // rows and raises no error.
                    cmd.Parameters.AddWithValue("@id", setup.SetupId);
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // One command runs the INSERT and then selects the new rowid, so ExecuteScalar
                    // returns that id from the same connection.
                    cmd.CommandText = @"
                        INSERT INTO Setup
                        (SupervisorName, LicenseNumber, FontName_SummaryReport, FontName_StepSupervisionLog,
                         FontName_StepChecklist, FontName_TradeSupervisionLog, FontName_TradeChecklist, FontName_DailySupervisionLog,
                         UseDocumentNumber, DocumentNumberPrefix, SignatureImage, SignatureFileName,
                         SignatureImageUpdatedAt, CreatedAt, UpdatedAt)
                        VALUES
                        (@supervisor,@license,@f1,@f2,@f3,@f4,@f5,@f6,@useDoc,@prefix,@sigImage,@sigFile,@sigUpdated,@created,@updated);
                        SELECT last_insert_rowid();
                    ";
                    // @created is bound only on insert, so an update never changes CreatedAt.
                    cmd.Parameters.AddWithValue("@created", DatabaseHelper.SetDateValue(DateTime.Now));
                    // last_insert_rowid() returns a 64-bit value, which is converted to the
                    // model's int id.
                    setup.SetupId = Convert.ToInt32(cmd.ExecuteScalar());
                }

                tx.Commit();
            }
            catch (Exception ex)
            {
                throw new Exception("설정 저장 중 오류가 발생했습니다.", ex);
            }
        }

        /// <summary>
        /// Binds the 14 parameters that both the UPDATE and INSERT text refer to. Null strings are
        /// replaced by the same defaults LoadSetup uses, so a saved-then-loaded model reads back
        /// the same values.
        /// </summary>
        private void AddCommonParameters(SqliteCommand cmd, SetupModel setup)
        {
            cmd.Parameters.AddWithValue("@supervisor", setup.SupervisorName ?? "");
            cmd.Parameters.AddWithValue("@license", setup.LicenseNumber ?? "");
            cmd.Parameters.AddWithValue("@f1", setup.FontName_SummaryReport ?? "굴림");
            cmd.Parameters.AddWithValue("@f2", setup.StepSupervisionLogFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f3", setup.StepChecklistFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f4", setup.TradeSupervisionLogFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f5", setup.TradeChecklistFont ?? "굴림");
            cmd.Parameters.AddWithValue("@f6", setup.FontName_DailySupervisionLog ?? "굴림");
            cmd.Parameters.AddWithValue("@useDoc", setup.UseDocumentNumber);
            cmd.Parameters.AddWithValue("@prefix", setup.DocumentNumberPrefix ?? "");
            // The cast to object lets ?? pick DBNull.Value. A null image is then stored as SQL
            // NULL, which LoadSetup turns back into null.
            cmd.Parameters.AddWithValue("@sigImage", (object)setup.SignatureImage ?? DBNull.Value);
            cmd.Parameters.AddWithValue("@sigFile", setup.SignatureFileName ?? "");
            // The nullable timestamp is passed to DatabaseHelper.SetDateValue as it is. This
            // method never sets it, so callers must update it when they change the image.
            cmd.Parameters.AddWithValue("@sigUpdated", DatabaseHelper.SetDateValue(setup.SignatureImageUpdatedAt));
            // UpdatedAt is set to the current local time on every save, whether the save inserts
            // or updates.
            cmd.Parameters.AddWithValue("@updated", DatabaseHelper.SetDateValue(DateTime.Now));
        }
        #endregion

        #region Columns
        /// <summary>
        /// Only LoadSetup uses these names, through GetOrdinal and the reader's indexer. SaveSetup
        /// writes the column names inside its SQL text, so renaming a column means changing both
        /// places.
        /// </summary>
        private static class Columns
        {
            public const string SetupId = "SetupId";
            public const string SupervisorName = "SupervisorName";
            public const string LicenseNumber = "LicenseNumber";
            public const string FontName_SummaryReport = "FontName_SummaryReport";
            public const string FontName_StepSupervisionLog = "FontName_StepSupervisionLog";
            public const string FontName_StepChecklist = "FontName_StepChecklist";
            public const string FontName_TradeSupervisionLog = "FontName_TradeSupervisionLog";
            public const string FontName_TradeChecklist = "FontName_TradeChecklist";
            public const string FontName_DailySupervisionLog = "FontName_DailySupervisionLog";
            public const string UseDocumentNumber = "UseDocumentNumber";
            public const string DocumentNumberPrefix = "DocumentNumberPrefix";
            public const string SignatureImage = "SignatureImage";
            public const string SignatureFileName = "SignatureFileName";
            public const string SignatureImageUpdatedAt = "SignatureImageUpdatedAt";
            public const string CreatedAt = "CreatedAt";
            public const string UpdatedAt = "UpdatedAt";
        }
        #endregion
    }
}
