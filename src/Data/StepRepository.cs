/*
 * Reads and writes checklist step rows (CLStep) in a SQLite database, along with the project,
 * stage, dong, work type, checklist item and supervisor lookups those rows refer to.
 * StepRepository fixes one connection string when it is built. Every method opens a fresh
 * connection with that string, runs one or two parameterised commands, and disposes the connection
 * before returning, so no call depends on another having run first. No SQL here removes a row:
 * deletions set IsDeleted = 1, and the CLStep, Projects and supervisor reads filter on IsDeleted =
 * 0. CLStep periods are written and compared as yyyy-MM-dd text, and timestamps as yyyy-MM-dd
 * HH:mm:ss text.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Windows;
using Chicklist.Models;
using System.Linq;

namespace Chicklist.Data
{
    /// <summary>
    /// Each method builds, opens and disposes its own SqliteConnection inside a using block. No
    /// transaction spans two calls, so a caller that runs a delete followed by inserts gets
    /// separate commits.
    /// </summary>
    public class StepRepository
    {
        /// <summary>
        /// Set only in the constructor and read by every method to open its connection.
        /// </summary>
        public string ConnectionString { get; }

        // DatabaseHelper의 연결 문자열을 기본값으로 사용
        public StepRepository(string connectionString = null)
        {
            // 싱글톤 헬퍼에서 정적인 연결 문자열을 가져옵니다.
            string staticConn = DatabaseHelper.Instance.ConnectionString;

            // ViewModel에서 "checklist.db" 파일명만 넘겼다면 경로가 포함된 staticConn 사용
            if (string.IsNullOrEmpty(connectionString) || connectionString.Contains("=checklist.db;"))
            {
                // Examples: null, "" or "Data Source=checklist.db;" all fall back to the helper's
                // string. "Data Source=checklist.db" without the trailing semicolon contains no
                // "=checklist.db;" and is kept as given.
                ConnectionString = staticConn;
            }
            else
            {
                ConnectionString = connectionString;
            }
        }

        // 프로젝트에 해당하는 구체적인 CLStep 검색기 
        public List<StepItem> GetCLStepItems(int projectId)
        {
            // Stays empty when the project has no matching steps, so callers get an empty list
            // rather than null.
            var list = new List<StepItem>();

            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();

                // Step rows are filtered by the project's current supervision type, so it must be
                // read before the main query runs.
                int supervisionTypeId;
                using (var cmd = new SqliteCommand("SELECT SupervisionTypeId FROM Projects WHERE ProjectId = @ProjectId AND IsDeleted = 0;", conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    var result = cmd.ExecuteScalar();
                    // A missing or soft-deleted project gives no row, so ExecuteScalar returns
                    // null and the id becomes 0. The second query then matches only steps whose
                    // SupervisionTypeId is 0.
                    supervisionTypeId = result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
                }

                // ChecklistItemStepId로 연결하여 ReviewCategory, ReviewDetail 가져오기
                var sql = @"
        SELECT 
            c.*, 
            sn.StageName AS StageName,
            d.DongName,           -- DongInfo 테이블에서 동 이름 가져오기
            cis.ReviewCategory, 
            cis.ReviewDetail
        FROM CLStep c
        LEFT JOIN ChecklistItemStep cis ON c.ChecklistItemStepId = cis.ItemId
        LEFT JOIN StageName sn ON c.StageId = sn.Id
        LEFT JOIN DongInfo d ON c.DongId = d.DongId -- 실제 테이블명 'DongInfo' 사용
        WHERE c.ProjectId = @ProjectId
          AND c.SupervisionTypeId = @SupervisionTypeId
          AND c.IsDeleted = 0
        ORDER BY d.DongName, c.StageId, c.PeriodStart, c.PeriodEnd, cis.ItemId;";

                // In SQLite, NULL sorts first in ascending order. Steps whose DongId has no
                // DongInfo row therefore come before every named dong, even though they are shown
                // as "미지정" below. Within a dong, rows are ordered by stage, then by period text,
                // then by checklist item.
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    cmd.Parameters.AddWithValue("@SupervisionTypeId", supervisionTypeId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns come from c.* plus the joined aliases and are looked up by
                            // name, so renaming a CLStep column breaks the GetOrdinal call for it.
                            // Nullable text columns become null, except DongName, which becomes
                            // the placeholder "미지정".
                            list.Add(new StepItem
                            {
                                CLStepId = reader.GetInt32(reader.GetOrdinal("CLStepId")),
                                ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),

                                // DongId도 reader에서 읽는다
                                DongId = reader.IsDBNull(reader.GetOrdinal("DongId")) ? 0 : reader.GetInt32(reader.GetOrdinal("DongId")),
                                DongName = reader.IsDBNull(reader.GetOrdinal("DongName")) ? "미지정" : reader.GetString(reader.GetOrdinal("DongName")),

                                SupervisionTypeId = reader.GetInt32(reader.GetOrdinal("SupervisionTypeId")),
                                StageId = reader.GetInt32(reader.GetOrdinal("StageId")),
                                StageName = reader.IsDBNull(reader.GetOrdinal("StageName")) ? null : reader.GetString(reader.GetOrdinal("StageName")),

                                WorkTypeId = reader.GetInt32(reader.GetOrdinal("WorkTypeId")),
                                ChecklistItemStepId = reader.GetInt32(reader.GetOrdinal("ChecklistItemStepId")),

                                DocumentNumber = reader.IsDBNull(reader.GetOrdinal("DocumentNumber")) ? null : reader.GetString(reader.GetOrdinal("DocumentNumber")),
                                DocumentSeq = reader.IsDBNull(reader.GetOrdinal("DocumentSeq")) ? 0 : reader.GetInt32(reader.GetOrdinal("DocumentSeq")),
                                IssuedDate = reader.IsDBNull(reader.GetOrdinal("IssuedDate")) ? null : reader.GetString(reader.GetOrdinal("IssuedDate")),
                                PeriodStart = ParseNullableDate(reader, "PeriodStart") ?? DateTime.MinValue,
                                PeriodEnd = ParseNullableDate(reader, "PeriodEnd") ?? DateTime.MinValue,

                                IsCompliant = reader.IsDBNull(reader.GetOrdinal("IsCompliant")) ? 0 : reader.GetInt32(reader.GetOrdinal("IsCompliant")),
                                ActionRequired = reader.IsDBNull(reader.GetOrdinal("ActionRequired")) ? null : reader.GetString(reader.GetOrdinal("ActionRequired")),

                                // ChecklistItemStep에서 조인된 값 할당
                                ReviewCategory = reader.IsDBNull(reader.GetOrdinal("ReviewCategory")) ? null : reader.GetString(reader.GetOrdinal("ReviewCategory")),
                                ReviewDetail = reader.IsDBNull(reader.GetOrdinal("ReviewDetail")) ? null : reader.GetString(reader.GetOrdinal("ReviewDetail"))
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns the non-deleted steps of one exact group: project, stage, period start, period
        /// end and dong all equal the arguments. Unlike GetCLStepItems, it does not filter by
        /// supervision type, and it keeps PeriodStart and PeriodEnd as the stored text instead of
        /// parsing them.
        /// </summary>
        public List<CLStep> GetCLStepsByStageAndPeriod(int projectId, int stageId, DateTime periodStart, DateTime periodEnd, int dongId)
        {
            var list = new List<CLStep>();

            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();

                // DongInfo 테이블 조인 및 정렬
                var sql = @"
        SELECT 
            c.*, 
            sn.StageName, 
            d.DongName,
            wt.WorkType AS WorkTypeName,
            cis.ReviewCategory, 
            cis.ReviewDetail
        FROM CLStep c
        LEFT JOIN ChecklistItemStep cis ON c.ChecklistItemStepId = cis.ItemId
        LEFT JOIN StageName sn ON c.StageId = sn.Id
        LEFT JOIN WorkType wt ON c.WorkTypeId = wt.Id
        LEFT JOIN DongInfo d ON c.DongId = d.DongId
        WHERE c.ProjectId = @ProjectId
          AND c.StageId = @StageId
          AND c.PeriodStart = @PeriodStart
          AND c.PeriodEnd = @PeriodEnd
          AND c.DongId = @DongId
          AND c.IsDeleted = 0
        ORDER BY cis.ItemId;"; // 정렬 기준 ItemId

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    cmd.Parameters.AddWithValue("@StageId", stageId);
                    // The period match is an exact text comparison. A stored period equals the
                    // argument only if it was written as yyyy-MM-dd with nothing appended, so a
                    // stored value with a time part, or an empty string, never matches.
                    cmd.Parameters.AddWithValue("@PeriodStart", periodStart.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@PeriodEnd", periodEnd.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@DongId", dongId);

                    // Results are ordered only by checklist item id, so steps whose item has no
                    // ChecklistItemStep row (NULL ItemId) come first.
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            list.Add(new CLStep
                            {
                                CLStepId = reader.GetInt32(reader.GetOrdinal("CLStepId")),
                                ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),

                                // DongId 데이터 읽기
                                DongId = reader.IsDBNull(reader.GetOrdinal("DongId")) ? 0 : reader.GetInt32(reader.GetOrdinal("DongId")),
                                DongName = reader.IsDBNull(reader.GetOrdinal("DongName")) ? "미지정" : reader.GetString(reader.GetOrdinal("DongName")),

                                SupervisionTypeId = reader.GetInt32(reader.GetOrdinal("SupervisionTypeId")),
                                StageId = reader.GetInt32(reader.GetOrdinal("StageId")),
                                WorkTypeId = reader.GetInt32(reader.GetOrdinal("WorkTypeId")),
                                ChecklistItemStepId = reader.GetInt32(reader.GetOrdinal("ChecklistItemStepId")),

                                DocumentNumber = reader.IsDBNull(reader.GetOrdinal("DocumentNumber")) ? null : reader.GetString(reader.GetOrdinal("DocumentNumber")),
                                IssuedDate = reader.IsDBNull(reader.GetOrdinal("IssuedDate")) ? null : reader.GetString(reader.GetOrdinal("IssuedDate")),
                                PeriodStart = reader.IsDBNull(reader.GetOrdinal("PeriodStart")) ? null : reader.GetString(reader.GetOrdinal("PeriodStart")),
                                PeriodEnd = reader.IsDBNull(reader.GetOrdinal("PeriodEnd")) ? null : reader.GetString(reader.GetOrdinal("PeriodEnd")),

                                IsCompliant = reader.IsDBNull(reader.GetOrdinal("IsCompliant")) ? 0 : reader.GetInt32(reader.GetOrdinal("IsCompliant")),
                                ActionRequired = reader.IsDBNull(reader.GetOrdinal("ActionRequired")) ? null : reader.GetString(reader.GetOrdinal("ActionRequired")),

                                // StageName, WorkTypeName, ReviewCategory, ReviewDetail 할당
                                StageName = reader.IsDBNull(reader.GetOrdinal("StageName")) ? null : reader.GetString(reader.GetOrdinal("StageName")),
                                WorkTypeName = reader.IsDBNull(reader.GetOrdinal("WorkTypeName")) ? null : reader.GetString(reader.GetOrdinal("WorkTypeName")),
                                ReviewCategory = reader.IsDBNull(reader.GetOrdinal("ReviewCategory")) ? null : reader.GetString(reader.GetOrdinal("ReviewCategory")),
                                ReviewDetail = reader.IsDBNull(reader.GetOrdinal("ReviewDetail")) ? null : reader.GetString(reader.GetOrdinal("ReviewDetail"))
                            });
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Inserts one new step as not deleted and lets the database assign CLStepId. DocumentSeq
        /// and DocumentNumber are taken as given, so callers that number documents read
        /// GetMaxDocumentSeq and GetLastDocumentNumber first.
        /// </summary>
        public void InsertCLStep(CLStep step)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();

                var sql = @"
        INSERT INTO CLStep 
        (ProjectId, DongId, SupervisionTypeId, StageId, WorkTypeId, ChecklistItemStepId, 
         DocumentNumber, DocumentSeq, IssuedDate, PeriodStart, PeriodEnd, IsCompliant, 
         ActionRequired, ChiefSupervisorSign, ArchitectAssistantSign, IsDeleted, 
         CreatedDate, ModifiedDate, Category, DisciplineSupervisorId)
        VALUES 
        (@ProjectId, @DongId, @SupervisionTypeId, @StageId, @WorkTypeId, @ChecklistItemStepId, 
         @DocumentNumber, @DocumentSeq, @IssuedDate, @PeriodStart, @PeriodEnd, @IsCompliant, 
         @ActionRequired, @ChiefSupervisorSign, @ArchitectAssistantSign, 0, 
         @CreatedDate, @ModifiedDate, @Category, @DisciplineSupervisorId);";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", step.ProjectId);
                    cmd.Parameters.AddWithValue("@DongId", step.DongId);
                    cmd.Parameters.AddWithValue("@SupervisionTypeId", step.SupervisionTypeId);
                    cmd.Parameters.AddWithValue("@StageId", step.StageId);
                    cmd.Parameters.AddWithValue("@WorkTypeId", step.WorkTypeId);
                    cmd.Parameters.AddWithValue("@ChecklistItemStepId", step.ChecklistItemStepId);
                    // Null text fields are stored as empty strings rather than NULL. An empty
                    // DocumentNumber is later skipped by GetLastDocumentNumber. An empty
                    // PeriodStart parses to no date in GetCLStepItems, which then falls back to
                    // DateTime.MinValue.
                    cmd.Parameters.AddWithValue("@DocumentNumber", step.DocumentNumber ?? string.Empty);
                    cmd.Parameters.AddWithValue("@DocumentSeq", step.DocumentSeq);
                    cmd.Parameters.AddWithValue("@IssuedDate", step.IssuedDate ?? string.Empty);
                    cmd.Parameters.AddWithValue("@PeriodStart", step.PeriodStart ?? string.Empty);
                    cmd.Parameters.AddWithValue("@PeriodEnd", step.PeriodEnd ?? string.Empty);
                    cmd.Parameters.AddWithValue("@IsCompliant", step.IsCompliant);
                    cmd.Parameters.AddWithValue("@ActionRequired", step.ActionRequired ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ChiefSupervisorSign", step.ChiefSupervisorSign ?? string.Empty);
                    cmd.Parameters.AddWithValue("@ArchitectAssistantSign", step.ArchitectAssistantSign ?? string.Empty);
                    // CreatedDate and ModifiedDate are each formatted from a separate DateTime.Now
                    // call, in the same text format used by the update methods.
                    cmd.Parameters.AddWithValue("@CreatedDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@ModifiedDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@Category", step.Category ?? string.Empty);
                    cmd.Parameters.AddWithValue("@DisciplineSupervisorId", step.DisciplineSupervisorId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Soft-deletes the whole group that GetCLStepsByStageAndPeriod would return for the same
        /// arguments, so that read returns nothing for the group afterwards. Any project-wide
        /// filter is ignored here too: every supervision type in the group is hit.
        /// </summary>
        public void DeleteCLStepsByStageAndPeriod(int projectId, int stageId, DateTime periodStart, DateTime periodEnd, int dongId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();

                // The IsDeleted = 0 condition leaves rows that were already deleted untouched, so
                // their ModifiedDate keeps the time of their first deletion.
                var sql = @"
                UPDATE CLStep
                SET IsDeleted = 1,
                    ModifiedDate = @ModifiedDate
                WHERE ProjectId = @ProjectId
                  AND StageId = @StageId
                  AND PeriodStart = @PeriodStart
                  AND PeriodEnd = @PeriodEnd
                  AND DongId = @DongId
                  AND IsDeleted = 0;";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    cmd.Parameters.AddWithValue("@StageId", stageId);
                    cmd.Parameters.AddWithValue("@PeriodStart", periodStart.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@PeriodEnd", periodEnd.ToString("yyyy-MM-dd"));
                    cmd.Parameters.AddWithValue("@DongId", dongId);
                    cmd.Parameters.AddWithValue("@ModifiedDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gives the largest DocumentSeq among the project's live steps, or 0 when there are none.
        /// </summary>
        public int GetMaxDocumentSeq(int projectId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // Deleted rows are excluded. With live sequences 1 and 2 and a deleted row holding
                // 3, the result is 2.
                string sql = "SELECT MAX(DocumentSeq) FROM CLStep WHERE ProjectId = @ProjectId AND IsDeleted = 0";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    var result = cmd.ExecuteScalar();
                    // DBNull도 체크
                    if (result == null || result == DBNull.Value) return 0;
                    // MAX over no rows yields SQL NULL, which arrives as DBNull and is turned into
                    // 0 above, so a new project's first sequence can be computed as this result
                    // plus one.
                    return Convert.ToInt32(result);
                }
            }
        }

        /// <summary>
        /// Returns the document number of the live step with the highest DocumentSeq, skipping rows
        /// whose number is NULL or empty. It returns an empty string when no such row exists.
        /// </summary>
        public string GetLastDocumentNumber(int projectId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();

                // Seq 순서대로(DocumentSeq DESC) 목록을 볼 때, 
                // "지정번호(DocumentNumber)"는 DocumentSeq 순서대로 흘러가는 기준축이 됩니다.
                // 따라서 현재 시간(CreatedDate)이 아니라 가장 높은 Seq를 가진 행의 번호를 가져와야 합니다.
                // 빈 문자열이 아닌(의미있는) 마지막 번호를 찾습니다.
                string sql = @"SELECT DocumentNumber FROM CLStep 
                   WHERE ProjectId = @ProjectId 
                   AND IsDeleted = 0
                   AND DocumentNumber IS NOT NULL AND DocumentNumber != ''
                   ORDER BY DocumentSeq DESC, CLStepId DESC LIMIT 1";

                // Ties on DocumentSeq go to the larger CLStepId. With seq 5 on both step 10 ("A")
                // and step 12 ("B"), the result is "B".
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    // 결과가 없으면 빈 문자열 반환
                    return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Overwrites the number and sequence of a single step, found by id whether or not it is
        /// deleted, and stamps ModifiedDate.
        /// </summary>
        public void UpdateDocumentOrder(int clStepId, string newDocNum, int newSeq)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                string sql = @"
        UPDATE CLStep 
        SET DocumentNumber = @DocNum, 
            DocumentSeq = @Seq,
            ModifiedDate = @ModifiedDate
        WHERE CLStepId = @Id;";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    // A null number is written as SQL NULL, unlike InsertCLStep, which writes an
                    // empty string. GetLastDocumentNumber skips both forms.
                    cmd.Parameters.AddWithValue("@DocNum", newDocNum ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Seq", newSeq);
                    cmd.Parameters.AddWithValue("@ModifiedDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    cmd.Parameters.AddWithValue("@Id", clStepId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Soft-deletes a single step by id. Unlike DeleteCLStepsByStageAndPeriod, it leaves
        /// ModifiedDate as it was.
        /// </summary>
        public void MarkCLStepDeleted(int clStepId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                string sql = "UPDATE CLStep SET IsDeleted = 1 WHERE CLStepId = @CLStepId;";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@CLStepId", clStepId);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        // 프로젝트 부가정보를 가져오는 메서드
        public ProjectModel GetProjectById(int projectId)
        {
            // Loads the project's header details, or returns null when the id is missing or the
            // project is soft-deleted.
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                string query = "SELECT * FROM Projects WHERE ProjectId = @ProjectId AND IsDeleted = 0;";
                using (var cmd = new SqliteCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Null text columns become empty strings instead of null, and null
                            // SupervisionTypeId and DongCount become 0. The five date columns go
                            // through ParseNullableDate and can stay null.
                            return new ProjectModel
                            {
                                ProjectId = reader.GetInt32(reader.GetOrdinal("ProjectId")),
                                ProjectName = reader.IsDBNull(reader.GetOrdinal("ProjectName")) ? "" : reader.GetString(reader.GetOrdinal("ProjectName")),
                                PermitNumber = reader.IsDBNull(reader.GetOrdinal("PermitNumber")) ? "" : reader.GetString(reader.GetOrdinal("PermitNumber")),
                                Location = reader.IsDBNull(reader.GetOrdinal("Location")) ? "" : reader.GetString(reader.GetOrdinal("Location")),
                                ArchitecturalOwner = reader.IsDBNull(reader.GetOrdinal("ArchitecturalOwner")) ? "" : reader.GetString(reader.GetOrdinal("ArchitecturalOwner")),
                                Architect = reader.IsDBNull(reader.GetOrdinal("Architect")) ? "" : reader.GetString(reader.GetOrdinal("Architect")),
                                ProjectScale = reader.IsDBNull(reader.GetOrdinal("ProjectScale")) ? "" : reader.GetString(reader.GetOrdinal("ProjectScale")),
                                TotalArea = reader.IsDBNull(reader.GetOrdinal("TotalArea")) ? "" : reader.GetString(reader.GetOrdinal("TotalArea")),
                                Floors = reader.IsDBNull(reader.GetOrdinal("Floors")) ? "" : reader.GetString(reader.GetOrdinal("Floors")),
                                MainPurpose = reader.IsDBNull(reader.GetOrdinal("MainPurpose")) ? "" : reader.GetString(reader.GetOrdinal("MainPurpose")),
                                SupervisionTypeId = reader.IsDBNull(reader.GetOrdinal("SupervisionTypeId")) ? 0 : reader.GetInt32(reader.GetOrdinal("SupervisionTypeId")),
                                MainStructure = reader.IsDBNull(reader.GetOrdinal("MainStructure")) ? "" : reader.GetString(reader.GetOrdinal("MainStructure")),
                                PermitDate = ParseNullableDate(reader, "PermitDate"),
                                StartDate = ParseNullableDate(reader, "StartDate"),
                                PlannedCompletionDate = ParseNullableDate(reader, "PlannedCompletionDate"),
                                ContractPeriodStart = ParseNullableDate(reader, "ContractPeriodStart"),
                                ContractPeriodEnd = ParseNullableDate(reader, "ContractPeriodEnd"),
                                Status = reader.IsDBNull(reader.GetOrdinal("Status")) ? "" : reader.GetString(reader.GetOrdinal("Status")),
                                DongCount = reader.IsDBNull(reader.GetOrdinal("DongCount")) ? 0 : reader.GetInt32(reader.GetOrdinal("DongCount"))
                            };
                        }
                        // Reached when the query returns no row. ProjectId is unique in practice
                        // only if the schema makes it so, and only the first row is read.
                        return null;
                    }
                }
            }
        }

        // 날짜 컬럼을 DateTime?으로 변환합니다. 값이 없거나 해석할 수 없으면 null을 반환합니다.
        private DateTime? ParseNullableDate(SqliteDataReader reader, string columnName)
        {
            // Shared by GetCLStepItems and GetProjectById. It throws if the column name is not in
            // the result set, because GetOrdinal is called before the null check.
            int ordinal = reader.GetOrdinal(columnName);
            if (reader.IsDBNull(ordinal)) return null;

            // The text is parsed with DateTime.TryParse using the current culture. An empty string
            // or an unrecognised format gives null, just as a NULL column does.
            if (DateTime.TryParse(reader.GetString(ordinal), out DateTime result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Looks up a supervision type's display name by id. This table is not filtered on
        /// IsDeleted.
        /// </summary>
        public string GetSupervisionTypeName(int supervisionTypeId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // SupervisionType 테이블에서 조회
                string sql = "SELECT SupervisionType FROM SupervisionType WHERE Id = @Id";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@Id", supervisionTypeId);
                    // No row gives null, which becomes an empty string. A NULL value comes back as
                    // DBNull, whose ToString is also empty, so both cases return "".
                    return cmd.ExecuteScalar()?.ToString() ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Picks one live Supervisors row for the project. Without ORDER BY, SQLite does not define
        /// which row is returned when several qualify.
        /// </summary>
        public string GetChiefSupervisorName(int projectId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // Supervisors 테이블에서 프로젝트 ID로 조회
                string sql = @"
                SELECT ResponsiblePerson 
                FROM Supervisors 
                WHERE ProjectId = @PId AND IsDeleted = 0 
                LIMIT 1";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@PId", projectId);
                    // The placeholder "미지정" is returned only when no row exists. A row whose
                    // ResponsiblePerson is NULL yields an empty string instead.
                    return cmd.ExecuteScalar()?.ToString() ?? "미지정";
                }
            }
        }

        /// <summary>
        /// Same pattern as GetChiefSupervisorName, over DisciplineSupervisors: any one live row for
        /// the project, with no defined order.
        /// </summary>
        public string GetDisciplineSupervisorName(int projectId)
        {
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // DisciplineSupervisors 테이블의 SupervisorName 조회
                string sql = @"
        SELECT SupervisorName 
        FROM DisciplineSupervisors 
        WHERE ProjectId = @PId AND IsDeleted = 0 
        LIMIT 1";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@PId", projectId);
                    // The fallback placeholder applies only when no row exists. A NULL
                    // SupervisorName yields an empty string.
                    return cmd.ExecuteScalar()?.ToString() ?? "미지정";
                }
            }
        }

        /// <summary>
        /// 프로젝트에 등록된 분야별 담당종합감리원 목록 중 첫 번째 데이터의 ID를 반환합니다.
        /// </summary>
        public int GetDisciplineSupervisorId(int projectId)
        {
            // The id can come from a different row than the name returned by
            // GetDisciplineSupervisorName, because neither query fixes an order.
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // ProjectId로 필터링하여 첫 번째 ID를 가져옵니다.
                string sql = "SELECT Id FROM DisciplineSupervisors WHERE ProjectId = @Id AND IsDeleted = 0 LIMIT 1";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@Id", projectId);
                    var result = cmd.ExecuteScalar();
                    // No live row gives 0, which InsertCLStep would then store as
                    // DisciplineSupervisorId.
                    return result != null ? Convert.ToInt32(result) : 0;
                }
            }
        }

        // 공종 선택창(StepSelectVM)에서 공종 목록 로드용 
        // StageId와 SupervisionTypeId에 맞는 ChecklistItemStep을 가져오는 쿼리
        public List<ChecklistItemStep> GetChecklistItemsByStage(int stageId, int supervisionTypeId)
        {
            // Filled with the checklist items available for a stage under one supervision type.
            // The list is empty when nothing matches.
            var list = new List<ChecklistItemStep>();
            using (var conn = new SqliteConnection(ConnectionString))
            {
                conn.Open();
                // CIS.StageName holds a stage id and is compared with stageId. The inner JOIN
                // drops items whose WorkType has no WorkType row. Ordering by WorkType, then
                // ItemId, keeps each work type's items together.
                string sql = @"
                SELECT CIS.ItemId, 
                       CIS.WorkType, 
                       WT.WorkType as WorkTypeName, 
                       CIS.ReviewCategory, 
                       CIS.ReviewDetail, 
                       CIS.SupervisionType
                FROM ChecklistItemStep CIS
                JOIN WorkType WT ON CIS.WorkType = WT.Id
                WHERE CIS.StageName = @StageId 
                  AND CIS.SupervisionType = @STypeId
                  AND CIS.IsDeleted = 0
                ORDER BY CIS.WorkType, CIS.ItemId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@StageId", stageId);
                    cmd.Parameters.AddWithValue("@STypeId", supervisionTypeId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Fields are read by position, so indexes 0 to 5 must stay in step
                            // with the SELECT column order above. Null ReviewCategory and
                            // ReviewDetail become empty strings.
                            list.Add(new ChecklistItemStep
                            {
                                ItemId = reader.GetInt32(0),
                                WorkType = reader.GetInt32(1),
                                WorkTypeName = reader.GetString(2),
                                ReviewCategory = reader.IsDBNull(3) ? "" : reader.GetString(3),
                                ReviewDetail = reader.IsDBNull(4) ? "" : reader.GetString(4),
                                SupervisionType = reader.GetInt32(5),
                            });
                        }
                    }
                }
            }
            // Items are returned in the query's work type, then item id, order.
            return list;
        }
    }
}
