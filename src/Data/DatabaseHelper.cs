/*
 * Manages the checklist SQLite database kept under the user's local application data folder. A
 * single lazily created instance resolves the file path and seeds the file on first run, either by
 * copying a bundled database or by running a schema script, and then exposes a connection string.
 * Each read method opens its own connection, joins an item table to its lookup tables and maps
 * rows to models, turning NULLs into empty strings or 0 and returning whatever it has collected if
 * anything throws. Name/id helpers convert between lookup names and ids so that edited models can
 * carry ids. Save methods open nothing: the caller passes an open connection and transaction, and
 * each item becomes an INSERT when its id is 0 and an UPDATE otherwise.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Windows;
using Microsoft.Data.Sqlite;
using System.IO;
using System.Globalization;
using Chicklist.Models;

namespace Chicklist.Data
{
    public class DatabaseHelper
    {
        /// <summary>
        /// The same file name is used for the bundled copy beside the executable and for the
        /// working copy in the data folder.
        /// </summary>
        private const string DbFileName = "checklist.db";
        /// <summary>
        /// Dates are stored as text in exactly this pattern; GetDateValue accepts nothing else and
        /// SetDateValue writes nothing else, so the two stay symmetric.
        /// </summary>
        private const string SqliteDateFormat = "yyyy-MM-dd";
        private static DatabaseHelper _instance;

        public string ConnectionString { get; private set; }

        /// <summary>
        /// The first access runs the constructor's file-system work and possible seeding. If that
        /// throws, _instance stays null, so the next access tries again.
        /// </summary>
        public static DatabaseHelper Instance => _instance ?? (_instance = new DatabaseHelper());

        private DatabaseHelper()
        {
            // The working database lives in a ChecklistApp subfolder of the per-user local
            // application data folder, which is created if it is absent.
            string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ChecklistApp");
            if (!Directory.Exists(dataFolder))
                Directory.CreateDirectory(dataFolder);

            string dbPath = Path.Combine(dataFolder, DbFileName);
            // Seeding has to finish before ConnectionString is set. If schema creation throws, the
            // exception leaves the constructor and no instance is stored.
            EnsureDatabaseFile(dbPath);
            ConnectionString = $"Data Source={dbPath}";
        }

        private void EnsureDatabaseFile(string targetDbPath)
        {
            // An existing file is never replaced, so user edits survive restarts; the bundled or
            // script-built database only seeds the first run.
            if (File.Exists(targetDbPath)) return;
            string exeFolder = AppDomain.CurrentDomain.BaseDirectory;
            string sourceDbPath = Path.Combine(exeFolder, DbFileName);
            if (File.Exists(sourceDbPath))
            {
                try
                {
                    // The false argument refuses to overwrite. Any copy failure is swallowed, and
                    // the constructor still points ConnectionString at this path.
                    File.Copy(sourceDbPath, targetDbPath, false);
                }
                catch (Exception) { /* ignore */ }
            }
            else
            {
                // 배포된 DB가 없으면 스키마 스크립트로 새로 만든다
                try
                {
                    // With the default open mode, Microsoft.Data.Sqlite creates the file when it
                    // opens a connection to a path that does not exist yet.
                    using var conn = new SqliteConnection($"Data Source={targetDbPath}");
                    conn.Open();
                    using var cmd = conn.CreateCommand();
                    // The whole script is read from Data\schema.sql next to the executable and
                    // sent as one command text.
                    cmd.CommandText = File.ReadAllText(Path.Combine(exeFolder, "Data", "schema.sql"));
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    // 만들다 만 파일이 남으면 다음 실행에서 스키마를 다시 만들지 않으므로 지운다
                    SqliteConnection.ClearAllPools();
                    // Pools are cleared first because a pooled connection can keep the file handle
                    // open, which would make this delete fail.
                    File.Delete(targetDbPath);
                    // Rethrowing lets the failure surface through the constructor, and so through
                    // the first Instance access.
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns null for a null value, DBNull, blank text, or text that does not match the
        /// stored pattern exactly after trimming. Text with a time part appended therefore yields
        /// null, because the whole string must match.
        /// </summary>
        public static DateTime? GetDateValue(object dbValue)
        {
            if (dbValue == DBNull.Value || dbValue == null || string.IsNullOrWhiteSpace(dbValue.ToString()))
                return null;
            string sVal = dbValue.ToString().Trim();
            string[] formats = { SqliteDateFormat };
            if (DateTime.TryParseExact(sVal, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                return date;
            return null;
        }

        /// <summary>
        /// A missing date becomes DBNull so that a bound parameter writes SQL NULL. Invariant
        /// culture keeps the digits and separators independent of the user's locale.
        /// </summary>
        public static object SetDateValue(DateTime? date)
        {
            if (!date.HasValue) return DBNull.Value;
            return date.Value.ToString(SqliteDateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads only rows with IsDeleted = 0, ordered by ItemId. For each lookup it returns both
        /// the joined name, for display, and the raw id, for saving.
        /// </summary>
        public List<StepItemModel> LoadStepItems()
        {
            var items = new List<StepItemModel>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // LEFT JOINs keep items whose lookup id has no matching row; the name then arrives
                // as NULL and is mapped to "" below.
                cmd.CommandText = @"
                    SELECT CIS.ItemId, CIS.ReviewDetail, SN.StageName AS StageName, CIS.ReviewCategory,
                           ST.SupervisionType AS SupervisionTypeName, WT.WorkType AS WorkTypeName,
                           CIS.SupervisionType AS SupervisionTypeId, SN.Id AS StageNameId,
                           CIS.WorkType AS WorkTypeId, CIS.IsDeleted
                    FROM ChecklistItemStep CIS
                    LEFT JOIN SupervisionType ST ON CIS.SupervisionType = ST.Id
                    LEFT JOIN StageName SN ON CIS.StageName = SN.Id
                    LEFT JOIN WorkType WT ON CIS.WorkType = WT.Id
                    WHERE CIS.IsDeleted = 0 ORDER BY CIS.ItemId;";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    // ItemId and IsDeleted are read without a NULL check, while every other column
                    // falls back to "" or 0. If an exception occurs mid-read, the rows mapped so
                    // far are still returned by the catch below.
                    items.Add(new StepItemModel
                    {
                        ItemId = reader.GetInt32(reader.GetOrdinal("ItemId")),
                        ReviewDetail = reader.IsDBNull(reader.GetOrdinal("ReviewDetail")) ? "" : reader.GetString(reader.GetOrdinal("ReviewDetail")),
                        StageName = reader.IsDBNull(reader.GetOrdinal("StageName")) ? "" : reader.GetString(reader.GetOrdinal("StageName")),
                        ReviewCategory = reader.IsDBNull(reader.GetOrdinal("ReviewCategory")) ? "" : reader.GetString(reader.GetOrdinal("ReviewCategory")),
                        SupervisionTypeName = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeName")) ? "" : reader.GetString(reader.GetOrdinal("SupervisionTypeName")),
                        WorkTypeName = reader.IsDBNull(reader.GetOrdinal("WorkTypeName")) ? "" : reader.GetString(reader.GetOrdinal("WorkTypeName")),
                        SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("SupervisionTypeId")),
                        StageNameId = reader.IsDBNull(reader.GetOrdinal("StageNameId")) ? 0 : reader.GetInt32(reader.GetOrdinal("StageNameId")),
                        WorkTypeId = reader.IsDBNull(reader.GetOrdinal("WorkTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("WorkTypeId")),
                        IsDeleted = reader.GetInt32(reader.GetOrdinal("IsDeleted"))
                    });
                }
            }
            catch { }
            return items;
        }

        // 1. SupervisionType (컬럼명: Id, SupervisionType)
        public List<string> LoadSupervisionTypes() => LoadStringList("SupervisionType", "SupervisionType");

        // 2. StageName (컬럼명: Id, StageName)
        public List<string> LoadStageNames() => LoadStringList("StageName", "StageName");

        // 3. WorkType (컬럼명: Id, WorkType)
        public List<string> LoadWorkTypes() => LoadStringList("WorkType", "WorkType");

        // 4. MainDiscipline (컬럼명: MainDisciplineId, MainDisciplineName)
        public List<string> LoadMainDisciplines() => LoadStringList("MainDiscipline", "MainDisciplineName");

        // 5. Discipline (컬럼명: DisciplineId, DisciplineName)
        public List<string> LoadDisciplines() => LoadStringList("Discipline", "DisciplineName");

        // 6. SubDiscipline (컬럼명: SubDisciplineId, SubDisciplineName)
        public List<string> LoadSubDisciplines() => LoadStringList("SubDiscipline", "SubDisciplineName");

        // 7. ContentCategory (컬럼명: ContentCategoryId, ContentCategoryName)
        public List<string> LoadContentCategories() => LoadStringList("ContentCategory", "ContentCategoryName");

        /// <summary>
        /// Table and column names are spliced into the SQL text, not bound as parameters, so
        /// callers must pass real identifiers; the wrappers above pass fixed names. With no ORDER
        /// BY, values come back in whatever order SQLite returns the rows.
        /// </summary>
        private List<string> LoadStringList(string tableName, string columnName)
        {
            var list = new List<string>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT {columnName} FROM {tableName};";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                    list.Add(reader.IsDBNull(0) ? "" : reader.GetString(0));
            }
            catch { }
            return list;
        }

        // --- ID와 이름을 상호 변환하는 함수들 ---

        public string LoadMainDisciplineName(int id) => LoadNameById("MainDiscipline", "MainDisciplineName", id, "MainDisciplineId");
        public string LoadDisciplineName(int id) => LoadNameById("Discipline", "DisciplineName", id, "DisciplineId");
        public string LoadSubDisciplineName(int id) => LoadNameById("SubDiscipline", "SubDisciplineName", id, "SubDisciplineId");
        public string LoadWorkTypeName(int id) => LoadNameById("WorkType", "WorkType", id, "Id");
        public string LoadContentCategoryName(int id) => LoadNameById("ContentCategory", "ContentCategoryName", id, "ContentCategoryId");
        public string LoadSupervisionTypeName(int id) => LoadNameById("SupervisionType", "SupervisionType", id, "Id");

        public int LoadMainDisciplineIdByName(string name) => LoadIdByName("MainDiscipline", "MainDisciplineName", name, "MainDisciplineId");
        public int LoadDisciplineIdByName(string name) => LoadIdByName("Discipline", "DisciplineName", name, "DisciplineId");
        public int LoadSubDisciplineIdByName(string name) => LoadIdByName("SubDiscipline", "SubDisciplineName", name, "SubDisciplineId");
        public int LoadContentCategoryIdByName(string name) => LoadIdByName("ContentCategory", "ContentCategoryName", name, "ContentCategoryId");
        public int LoadStageNameIdByName(string name) => LoadIdByName("StageName", "StageName", name, "Id");
        public int LoadSupervisionTypeIdByName(string name) => LoadIdByName("SupervisionType", "SupervisionType", name, "Id");
        public int LoadWorkTypeIdByName(string name) => LoadIdByName("WorkType", "WorkType", name, "Id");

        /// <summary>
        /// ExecuteScalar returns null when no row matches and DBNull when the value is NULL; both
        /// end up as "". Any exception also yields "", so callers cannot tell "missing" from
        /// "failed".
        /// </summary>
        private string LoadNameById(string table, string column, int id, string pkColumn)
        {
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Lookup tables differ in their key column: some use Id, others a table-specific
                // name such as DisciplineId, which is why the key column is passed in.
                cmd.CommandText = $"SELECT {column} FROM {table} WHERE {pkColumn} = @Id";
                cmd.Parameters.AddWithValue("@Id", id);
                return cmd.ExecuteScalar()?.ToString() ?? "";
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns 0 for a null or empty name, for no match, and on any error. This matches the 0
        /// that the loaders use for a NULL id, so 0 reads as "nothing selected".
        /// </summary>
        private int LoadIdByName(string table, string column, string name, string pkColumn)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Both sides are trimmed before comparing: a stored " Concrete " matches the input
                // "Concrete ". If several rows match, the first row SQLite returns wins.
                cmd.CommandText = $"SELECT {pkColumn} FROM {table} WHERE TRIM({column}) = @name";
                cmd.Parameters.AddWithValue("@name", name.Trim());
                var result = cmd.ExecuteScalar();
                // SQLite hands back integers as 64-bit values, and Convert.ToInt32 narrows them to
                // the int the models use.
                return result != null ? Convert.ToInt32(result) : 0;
            }
            catch { return 0; }
        }

        /// <summary>
        /// Follows the same shape as LoadStepItems but reads through the SqliteExtensions helpers.
        /// Here the foreign-key columns end in Id, whereas the step table reuses the lookup table
        /// names as column names.
        /// </summary>
        public List<TradeItemModel> LoadTradeItems()
        {
            var items = new List<TradeItemModel>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                // Six LEFT JOINs resolve every lookup id to its name. An item keeps its row even
                // when one or more ids are 0 or unmatched, and the missing names read as "".
                cmd.CommandText = @"
                    SELECT CIT.ItemId, CIT.ReviewDetail, CIT.StandardReference, CIT.SupervisionTypeId, 
                           ST.SupervisionType AS SupervisionTypeName, CIT.MainDisciplineId, MD.MainDisciplineName,
                           CIT.DisciplineId, D.DisciplineName, CIT.SubDisciplineId, SD.SubDisciplineName,
                           CIT.WorkTypeId, WT.WorkType AS WorkTypeName, CIT.ContentCategoryId, CC.ContentCategoryName, CIT.IsDeleted
                    FROM ChecklistItemTrade CIT
                    LEFT JOIN SupervisionType ST ON CIT.SupervisionTypeId = ST.Id
                    LEFT JOIN MainDiscipline MD ON CIT.MainDisciplineId = MD.MainDisciplineId
                    LEFT JOIN Discipline D ON CIT.DisciplineId = D.DisciplineId
                    LEFT JOIN SubDiscipline SD ON CIT.SubDisciplineId = SD.SubDisciplineId
                    LEFT JOIN WorkType WT ON CIT.WorkTypeId = WT.Id
                    LEFT JOIN ContentCategory CC ON CIT.ContentCategoryId = CC.ContentCategoryId
                    WHERE CIT.IsDeleted = 0 ORDER BY CIT.ItemId;";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    items.Add(new TradeItemModel
                    {
                        ItemId = reader.GetInt32(reader.GetOrdinal("ItemId")),
                        ReviewDetail = reader.SafeGetString("ReviewDetail"),
                        StandardReference = reader.SafeGetString("StandardReference"),
                        SupervisionTypeName = reader.SafeGetString("SupervisionTypeName"),
                        MainDisciplineName = reader.SafeGetString("MainDisciplineName"),
                        DisciplineName = reader.SafeGetString("DisciplineName"),
                        SubDisciplineName = reader.SafeGetString("SubDisciplineName"),
                        WorkTypeName = reader.SafeGetString("WorkTypeName"),
                        ContentCategoryName = reader.SafeGetString("ContentCategoryName"),
                        SupervisionTypeId = reader.SafeGetInt("SupervisionTypeId"),
                        MainDisciplineId = reader.SafeGetInt("MainDisciplineId"),
                        DisciplineId = reader.SafeGetInt("DisciplineId"),
                        SubDisciplineId = reader.SafeGetInt("SubDisciplineId"),
                        WorkTypeId = reader.SafeGetInt("WorkTypeId"),
                        ContentCategoryId = reader.SafeGetInt("ContentCategoryId"),
                        IsDeleted = reader.SafeGetInt("IsDeleted")
                    });
                }
            }
            catch { }
            return items;
        }

        /// <summary>
        /// Reads by column position: 0 is WeatherId and 1 is SkyCondition. There is no NULL check,
        /// so a NULL SkyCondition throws, and the catch returns the items read before that row.
        /// </summary>
        public List<WeatherInfoModel> LoadWeatherInfo()
        {
            var items = new List<WeatherInfoModel>();
            try
            {
                using var conn = new SqliteConnection(ConnectionString);
                conn.Open();
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT WeatherId, SkyCondition FROM WeatherInfo;";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    items.Add(new WeatherInfoModel { WeatherId = reader.GetInt32(0), SkyCondition = reader.GetString(1) });
                }
            }
            catch { }
            return items;
        }

        /// <summary>
        /// The caller owns the connection and transaction and decides whether to commit or roll
        /// back. Deletion is soft here: an UPDATE writes IsDeleted, and the row stays in the table,
        /// but LoadStepItems filters it out.
        /// </summary>
        public void SaveStepItems(IEnumerable<StepItemModel> items, SqliteConnection conn, SqliteTransaction transaction)
        {
            foreach (var item in items)
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                // ItemId 0 marks an item not yet in the table; any other value is treated as an
                // existing row to overwrite in full.
                if (item.ItemId == 0)
                    cmd.CommandText = "INSERT INTO ChecklistItemStep (ReviewDetail, ReviewCategory, SupervisionType, StageName, WorkType, IsDeleted) VALUES (@RD, @RC, @ST, @SN, @WT, @ID)";
                else
                    cmd.CommandText = "UPDATE ChecklistItemStep SET ReviewDetail=@RD, ReviewCategory=@RC, SupervisionType=@ST, StageName=@SN, WorkType=@WT, IsDeleted=@ID WHERE ItemId=@ItemId";

                // @ItemId is bound only for the UPDATE, since the INSERT text has no such
                // placeholder.
                if (item.ItemId != 0) cmd.Parameters.AddWithValue("@ItemId", item.ItemId);
                cmd.Parameters.AddWithValue("@RD", item.ReviewDetail ?? "");
                cmd.Parameters.AddWithValue("@RC", item.ReviewCategory ?? "");
                // Lookup ids are written as they are, so an unselected lookup is stored as 0 and
                // not as NULL.
                cmd.Parameters.AddWithValue("@ST", item.SupervisionTypeId);
                cmd.Parameters.AddWithValue("@SN", item.StageNameId);
                cmd.Parameters.AddWithValue("@WT", item.WorkTypeId);
                cmd.Parameters.AddWithValue("@ID", item.IsDeleted);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uses the same insert-or-update rule and caller-owned transaction as SaveStepItems, with
        /// a soft delete through the IsDeleted column.
        /// </summary>
        public void SaveTradeItems(IEnumerable<TradeItemModel> items, SqliteConnection conn, SqliteTransaction transaction)
        {
            foreach (var item in items)
            {
                using var cmd = conn.CreateCommand();
                cmd.Transaction = transaction;
                if (item.ItemId == 0)
                    cmd.CommandText = "INSERT INTO ChecklistItemTrade (ReviewDetail, StandardReference, SupervisionTypeId, MainDisciplineId, DisciplineId, SubDisciplineId, WorkTypeId, ContentCategoryId, IsDeleted) VALUES (@RD, @SR, @ST, @MD, @DI, @SI, @WI, @CI, @ID)";
                else
                    cmd.CommandText = "UPDATE ChecklistItemTrade SET ReviewDetail=@RD, StandardReference=@SR, SupervisionTypeId=@ST, MainDisciplineId=@MD, DisciplineId=@DI, SubDisciplineId=@SI, WorkTypeId=@WI, ContentCategoryId=@CI, IsDeleted=@ID WHERE ItemId=@ItemId";


                if (item.ItemId != 0) cmd.Parameters.AddWithValue("@ItemId", item.ItemId);
                cmd.Parameters.AddWithValue("@RD", item.ReviewDetail ?? "");
                cmd.Parameters.AddWithValue("@SR", item.StandardReference ?? "");
                cmd.Parameters.AddWithValue("@ST", item.SupervisionTypeId);
                cmd.Parameters.AddWithValue("@MD", item.MainDisciplineId);
                cmd.Parameters.AddWithValue("@DI", item.DisciplineId);
                cmd.Parameters.AddWithValue("@SI", item.SubDisciplineId);
                cmd.Parameters.AddWithValue("@WI", item.WorkTypeId);
                cmd.Parameters.AddWithValue("@CI", item.ContentCategoryId);
                cmd.Parameters.AddWithValue("@ID", item.IsDeleted);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Unlike the checklist tables, weather rows are hard-deleted. The four cases: new and
        /// deleted is skipped, existing and deleted gets a DELETE, new gets an INSERT, and existing
        /// gets an UPDATE.
        /// </summary>
        public void SaveWeatherInfo(IEnumerable<WeatherInfoModel> items, SqliteConnection conn, SqliteTransaction transaction)
        {
            foreach (var item in items)
            {
                // An item added and then removed before saving has no row to delete, so nothing is
                // sent for it.
                if (item.IsDeleted != 0 && item.WeatherId == 0) continue; // 추가 후 삭제한 항목은 저장하지 않음
                if (item.IsDeleted != 0 && item.WeatherId != 0)
                {
                    using var cmdDel = conn.CreateCommand();
                    cmdDel.Transaction = transaction;
                    cmdDel.CommandText = "DELETE FROM WeatherInfo WHERE WeatherId = @id";
                    cmdDel.Parameters.AddWithValue("@id", item.WeatherId);
                    cmdDel.ExecuteNonQuery();
                }
                else
                {
                    using var cmd = conn.CreateCommand();
                    cmd.Transaction = transaction;
                    if (item.WeatherId == 0)
                        cmd.CommandText = "INSERT INTO WeatherInfo (SkyCondition) VALUES (@SC)";
                    else
                        cmd.CommandText = "UPDATE WeatherInfo SET SkyCondition=@SC WHERE WeatherId=@id";

                    if (item.WeatherId != 0) cmd.Parameters.AddWithValue("@id", item.WeatherId);
                    // A null SkyCondition is stored as "", so LoadWeatherInfo's GetString can read
                    // it back later.
                    cmd.Parameters.AddWithValue("@SC", item.SkyCondition ?? "");
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// Reader helpers that look up a column by name and map NULL to "" or 0. A column name missing
    /// from the result set makes GetOrdinal throw.
    /// </summary>
    public static class SqliteExtensions
    {
        public static string SafeGetString(this SqliteDataReader r, string col) => r.IsDBNull(r.GetOrdinal(col)) ? "" : r.GetString(r.GetOrdinal(col));
        public static int SafeGetInt(this SqliteDataReader r, string col) => r.IsDBNull(r.GetOrdinal(col)) ? 0 : r.GetInt32(r.GetOrdinal(col));
    }
}
