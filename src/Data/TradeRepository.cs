/*
 * Reads and writes the SQLite tables behind checklist trade records, their master checklist items,
 * supervision logs and the lookup lists around them. Each public method opens its own connection
 * from the stored connection string, runs parameterized SQL and maps rows into models by column
 * position, so a SELECT list and its reader indexes must change together. Saves insert when
 * CLTradeId is null or non-positive and update otherwise. The batch save can also link the saved
 * trades to a log that EnsureSupervisionLog finds or creates and numbers through
 * GenerateLogDocumentNumber, all on one transaction. Deletes here only set IsDeleted to 1.
 */
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Chicklist.Models;
using Chicklist.ViewModels;
using System.Collections.ObjectModel;

namespace Chicklist.Data
{
    /// <summary>
    /// Holds only a connection string and keeps no connection open between calls, so each method
    /// stands alone. The one exception is that the transactional methods pass their open connection
    /// and transaction to EnsureSupervisionLog and GenerateLogDocumentNumber.
    /// </summary>
    public class TradeRepository
    {
        /// <summary>
        /// Set once in the constructor and used for every SqliteConnection this class opens.
        /// </summary>
        private readonly string _connectionString;

        // 생성자: 인자가 없으면 데이터베이스 헬퍼의 실제 경로 사용
        public TradeRepository(string connectionString = null)
        {
            // A null or empty argument, or any string containing "=checklist.db;", is replaced by
            // the DatabaseHelper singleton's connection string. For example "Data
            // Source=checklist.db;" takes this branch, while "Data Source=other.db;" is kept as
            // given.
            if (string.IsNullOrEmpty(connectionString) || connectionString.Contains("=checklist.db;"))
            {
                _connectionString = DatabaseHelper.Instance.ConnectionString;
            }
            else
            {
                // Any other string is used unchanged, which lets a caller point the repository at
                // a different database file.
                _connectionString = connectionString;
            }
        }



        /// <summary>
        /// Returns every non-deleted trade of a project, newest IssuedDate first and, on equal
        /// dates, the higher CLTradeId first. Lookup names are joined in. The reader indexes below
        /// follow the SELECT list position by position, so adding or moving a column means shifting
        /// every later index.
        /// </summary>
        public List<TradeItemModel> GetTradeItemsByProjectId(int projectId)
        {
            // The list is created before the try, so the caller always gets a list back. It is
            // empty when nothing matched, or it holds whatever rows were read before an exception,
            // because the catch below just falls through to the return.
            var items = new List<TradeItemModel>();

            // m.MiddleDisciplineName 대신 m.MainDisciplineName을 사용합니다.
            string sql = @"
                SELECT 
                    t.CLTradeId, t.ProjectId, t.DongId, d.DongName, t.IssuedDate,           
                    t.FloorInfo, t.Location, disp.DisciplineName, t.ChecklistItemTradeId,  
                    t.IsCompliant, t.DocumentNumber, t.ActionRequired, ct.ReviewDetail,    
                    wt.WorkType, cc.ContentCategoryName, m.MainDisciplineName,             
                    t.StandardReference, sd.SubDisciplineName,                             
                    t.ContractorInspectionDate, t.SupervisorInspectionDate, 
                    t.DisciplineManagerName, t.DisciplineSupervisorName, 

                    (SELECT ResponsiblePerson FROM Contractors 
                     WHERE ProjectId = @ProjectId AND IsDeleted = 0 
                     ORDER BY Id LIMIT 1) AS TotalContractor,           
                    
                    (SELECT ResponsiblePerson FROM Supervisors 
                     WHERE ProjectId = @ProjectId AND IsDeleted = 0 
                     ORDER BY Id LIMIT 1) AS TotalSupervisor             

                FROM CLTrade t
                JOIN ChecklistItemTrade ct ON t.ChecklistItemTradeId = ct.ItemId
                LEFT JOIN MainDiscipline m ON ct.MainDisciplineId = m.MainDisciplineId
                LEFT JOIN Discipline disp ON t.DisciplineId = disp.DisciplineId
                LEFT JOIN DongInfo d ON t.DongId = d.DongId
                LEFT JOIN WorkType wt ON ct.WorkTypeId = wt.Id
                LEFT JOIN ContentCategory cc ON ct.ContentCategoryId = cc.ContentCategoryId
                LEFT JOIN SubDiscipline sd ON t.SubDisciplineId = sd.SubDisciplineId
                WHERE t.ProjectId = @ProjectId AND t.IsDeleted = 0
                ORDER BY t.IssuedDate DESC, t.CLTradeId DESC";

            // The inner JOIN on ChecklistItemTrade drops trades whose ChecklistItemTradeId has no
            // matching master item. The other joins are LEFT JOINs, so a missing lookup yields a
            // NULL name, which GetStringSafe turns into empty text. The two scalar subqueries take
            // the contractor and the supervisor with the lowest Id in the project, so every row
            // carries the same pair of names.
            try
            {
                using (var conn = new SqliteConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqliteCommand(sql, conn))
                    {
                        // One @ProjectId value serves the outer WHERE and both subqueries.
                        cmd.Parameters.AddWithValue("@ProjectId", projectId);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // ChecklistItemTradeId becomes ItemId, IsCompliant becomes the
                                // nullable ResultStatus and ActionRequired becomes Remark. The two
                                // responsible-person columns fall back to a fixed placeholder text
                                // rather than empty text when the project has no such row. The
                                // first three columns and the item id are read with GetInt32 and
                                // no NULL test, so those columns are expected to hold integers.
                                items.Add(new TradeItemModel
                                {
                                    CLTradeId = reader.GetInt32(0),
                                    ProjectId = reader.GetInt32(1),
                                    DongId = reader.GetInt32(2),
                                    DongName = GetStringSafe(reader, 3),
                                    IssuedDate = GetStringSafe(reader, 4),
                                    FloorInfo = GetStringSafe(reader, 5),
                                    Location = GetStringSafe(reader, 6),
                                    DisciplineName = GetStringSafe(reader, 7),
                                    ItemId = reader.GetInt32(8),
                                    ResultStatus = reader.IsDBNull(9) ? null : reader.GetInt32(9),
                                    DocumentNumber = GetStringSafe(reader, 10),
                                    Remark = GetStringSafe(reader, 11),
                                    ReviewDetail = GetStringSafe(reader, 12),
                                    WorkTypeName = GetStringSafe(reader, 13),
                                    ContentCategoryName = GetStringSafe(reader, 14),

                                    // 인덱스 15번의 필드명을 MainDisciplineName으로 정확히 매칭
                                    MainDisciplineName = GetStringSafe(reader, 15),

                                    StandardReference = GetStringSafe(reader, 16),
                                    SubDisciplineName = GetStringSafe(reader, 17),
                                    ContractorCheckDate = GetStringSafe(reader, 18),
                                    SupervisorCheckDate = GetStringSafe(reader, 19),
                                    ManagerName = GetStringSafe(reader, 20),
                                    AssistantName = GetStringSafe(reader, 21),
                                    ContractorResponsiblePerson = GetStringSafe(reader, 22, "정보 없음"),
                                    TotalSupervisorName = GetStringSafe(reader, 23, "정보 없음")
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Success and a caught error both return this same list, so an empty result can also
            // mean that the query did not run.
            return items;
        }

        /// <summary>
        /// null 체크를 수행하여 안전하게 문자열을 읽어옵니다.
        /// </summary>
        private string GetStringSafe(SqliteDataReader reader, int index, string defaultValue = "")
        {
            // Returns defaultValue, which is empty unless given, only when the column is SQL NULL.
            // With the default, a NULL name and a stored empty name both read as "".
            return !reader.IsDBNull(index) ? reader.GetString(index) : defaultValue;
        }

        /// <summary>
        /// Ids of zero or below return empty text without opening a connection. An unknown id also
        /// gives empty text, because ExecuteScalar then returns null and the ?? supplies "".
        /// </summary>
        public string GetSubDisciplineNameById(int subDisciplineId)
        {
            if (subDisciplineId <= 0) return "";
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqliteCommand("SELECT SubDisciplineName FROM SubDiscipline WHERE SubDisciplineId = @id", conn))
                {
                    cmd.Parameters.AddWithValue("@id", subDisciplineId);
                    return cmd.ExecuteScalar()?.ToString() ?? "";
                }
            }
        }

        // 수정 시 필요한 모든 상세 정보(점검일자, 책임자 등)를 함께 조회하도록 보강
        public List<TradeItemModel> GetExistingTradeData(int pId, string date, int dId, string disciplineName)
        {
            // Loads the saved trades for one project, issued date, dong and discipline name, with
            // the extra ids, inspection dates, person names and DocumentSeq that editing needs.
            // Because the WHERE clause tests disp.DisciplineName, a trade with no matching
            // Discipline row never matches, even though that join is a LEFT JOIN.
            var list = new List<TradeItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // IssuedDate is compared as exact text. The save methods store a parsable date as
                // yyyy-MM-dd, so a caller passing another format finds nothing.
                string query = @"
SELECT 
    t.CLTradeId,                -- 0
    t.ProjectId,                -- 1
    t.DongId,                   -- 2
    t.IssuedDate,               -- 3
    t.FloorInfo,                -- 4
    t.Location,                 -- 5
    disp.DisciplineName,        -- 6
    t.ChecklistItemTradeId,     -- 7
    t.IsCompliant,              -- 8
    t.DocumentNumber,           -- 9
    t.ActionRequired,           -- 10
    t.StandardReference,        -- 11
    wt.WorkType,                -- 12
    cc.ContentCategoryName,     -- 13
    d.DongName,                 -- 14
    m.MainDisciplineName,       -- 15
    t.SupervisionTypeId,        -- 16
    st.SupervisionType,         -- 17
    t.DisciplineId,             -- 18
    t.WorkTypeId,               -- 19
    ct.ReviewDetail,            -- 20
    sd.SubDisciplineName,       -- 21
    t.SubDisciplineId,          -- 22
    t.ContractorInspectionDate, -- 23 [점검일]
    t.SupervisorInspectionDate, -- 24 [점검일]
    t.DisciplineManagerName,    -- 25 [공종별시공책임자 성함]
    t.DisciplineSupervisorName, -- 26 [건축사보 성함]
    t.DocumentSeq               -- 27
FROM CLTrade t
JOIN ChecklistItemTrade ct ON t.ChecklistItemTradeId = ct.ItemId
LEFT JOIN MainDiscipline m ON ct.MainDisciplineId = m.MainDisciplineId
LEFT JOIN Discipline disp ON t.DisciplineId = disp.DisciplineId
LEFT JOIN SupervisionType st ON t.SupervisionTypeId = st.Id 
LEFT JOIN DongInfo d ON t.DongId = d.DongId
LEFT JOIN WorkType wt ON ct.WorkTypeId = wt.Id
LEFT JOIN ContentCategory cc ON ct.ContentCategoryId = cc.ContentCategoryId
LEFT JOIN SubDiscipline sd ON t.SubDisciplineId = sd.SubDisciplineId
WHERE t.ProjectId = @pId 
  AND t.IssuedDate = @date 
  AND t.DongId = @dId 
  AND disp.DisciplineName = @discipline 
  AND t.IsDeleted = 0";

                using (var cmd = new SqliteCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", pId);
                    // A null date or discipline is bound as empty text rather than NULL, so it
                    // matches only rows that store empty text in that column.
                    cmd.Parameters.AddWithValue("@date", date ?? "");
                    cmd.Parameters.AddWithValue("@dId", dId);
                    cmd.Parameters.AddWithValue("@discipline", disciplineName ?? "");

                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // This mapping cannot be shared with GetTradeItemsByProjectId because
                            // the column order differs: DongName is index 14 here and 3 there.
                            // This query also has no responsible-person subqueries. Nullable id
                            // columns read as 0 and text columns read as "".
                            list.Add(new TradeItemModel
                            {
                                CLTradeId = r.GetInt32(0),
                                ProjectId = r.GetInt32(1),
                                DongId = r.GetInt32(2),
                                IssuedDate = r.IsDBNull(3) ? "" : r.GetString(3),
                                FloorInfo = r.IsDBNull(4) ? "" : r.GetString(4),
                                Location = r.IsDBNull(5) ? "" : r.GetString(5),
                                DisciplineName = r.IsDBNull(6) ? "" : r.GetString(6),
                                ItemId = r.GetInt32(7),
                                ResultStatus = r.IsDBNull(8) ? null : r.GetInt32(8),
                                DocumentNumber = r.IsDBNull(9) ? "" : r.GetString(9),
                                Remark = r.IsDBNull(10) ? "" : r.GetString(10),
                                StandardReference = r.IsDBNull(11) ? "" : r.GetString(11),
                                WorkTypeName = r.IsDBNull(12) ? "" : r.GetString(12),
                                ContentCategoryName = r.IsDBNull(13) ? "" : r.GetString(13),
                                DongName = r.IsDBNull(14) ? "" : r.GetString(14),
                                MainDisciplineName = r.IsDBNull(15) ? "" : r.GetString(15),

                                SupervisionTypeId = r.IsDBNull(16) ? 0 : r.GetInt32(16),
                                SupervisionTypeName = r.IsDBNull(17) ? "" : r.GetString(17),
                                DisciplineId = r.IsDBNull(18) ? 0 : r.GetInt32(18),
                                WorkTypeId = r.IsDBNull(19) ? 0 : r.GetInt32(19),
                                ReviewDetail = r.IsDBNull(20) ? "" : r.GetString(20),
                                SubDisciplineName = r.IsDBNull(21) ? "" : r.GetString(21),
                                SubDisciplineId = r.IsDBNull(22) ? 0 : r.GetInt32(22),

                                // 안전한 매핑 - 인덱스 순서대로 매칭
                                ContractorCheckDate = r.IsDBNull(23) ? "" : r.GetString(23),
                                SupervisorCheckDate = r.IsDBNull(24) ? "" : r.GetString(24),
                                ManagerName = r.IsDBNull(25) ? "" : r.GetString(25),
                                AssistantName = r.IsDBNull(26) ? "" : r.GetString(26),
                                DocumentSeq = r.IsDBNull(27) ? 0 : r.GetInt32(27)
                            });
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Lists master checklist items for one supervision type and discipline, optionally
        /// narrowed to a sub-discipline. Each item becomes a new TradeItemModel with no CLTradeId
        /// yet and with ResultStatus preset to 1, which is the status a new item starts with until
        /// the user changes it.
        /// </summary>
        public List<TradeItemModel> GetChecklistItems(int supervisionTypeId, int disciplineId, int? subDisciplineId)
        {
            var items = new List<TradeItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"
    SELECT 
        ci.ItemId, wt.WorkType, cc.ContentCategoryName, ci.ReviewDetail, m.MainDisciplineName, 
        ci.WorkTypeId, ci.MainDisciplineId, ci.DisciplineId, ci.SubDisciplineId, ci.SupervisionTypeId,
        sd.SubDisciplineName
    FROM ChecklistItemTrade ci
    LEFT JOIN MainDiscipline m ON ci.MainDisciplineId = m.MainDisciplineId
    LEFT JOIN WorkType wt ON ci.WorkTypeId = wt.Id
    LEFT JOIN ContentCategory cc ON ci.ContentCategoryId = cc.ContentCategoryId
    LEFT JOIN SubDiscipline sd ON ci.SubDisciplineId = sd.SubDisciplineId
    WHERE ci.SupervisionTypeId = @SupervisionTypeId 
      AND ci.DisciplineId = @DisciplineId
      AND (@SubDisciplineId IS NULL OR ci.SubDisciplineId = @SubDisciplineId) 
      AND ci.IsDeleted = 0
    ORDER BY ci.ItemId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@SupervisionTypeId", supervisionTypeId);
                    cmd.Parameters.AddWithValue("@DisciplineId", disciplineId);
                    // A null or zero sub-discipline is bound as DBNull, which makes
                    // "@SubDisciplineId IS NULL" true and switches that filter off. For example, 0
                    // returns items of every sub-discipline of the discipline, while 7 returns
                    // only items with SubDisciplineId 7.
                    cmd.Parameters.AddWithValue("@SubDisciplineId", (subDisciplineId == null || subDisciplineId == 0) ? (object)DBNull.Value : (object)subDisciplineId);

                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            items.Add(new TradeItemModel
                            {
                                ItemId = r.GetInt32(0),
                                WorkTypeName = r.IsDBNull(1) ? "" : r.GetString(1),
                                ContentCategoryName = r.IsDBNull(2) ? "" : r.GetString(2),
                                ReviewDetail = r.IsDBNull(3) ? "" : r.GetString(3),
                                MainDisciplineName = r.IsDBNull(4) ? "" : r.GetString(4),
                                WorkTypeId = r.IsDBNull(5) ? 0 : r.GetInt32(5),
                                MainDisciplineId = r.IsDBNull(6) ? 0 : r.GetInt32(6),
                                DisciplineId = r.IsDBNull(7) ? 0 : r.GetInt32(7),
                                SubDisciplineId = r.IsDBNull(8) ? 0 : r.GetInt32(8),
                                SupervisionTypeId = r.IsDBNull(9) ? 0 : r.GetInt32(9),
                                SubDisciplineName = r.IsDBNull(10) ? "" : r.GetString(10),
                                ResultStatus = 1
                            });
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// C# overload resolution picks this overload for a plain int third argument, and the
        /// nullable one for null or an int?. It returns items of the supervision type whose ItemId
        /// or SubDisciplineId equals tId, or whose DisciplineId equals dId. The MainDiscipline join
        /// is INNER, so items without a matching main discipline are left out, and the name at
        /// index 8 is filled for every returned row.
        /// </summary>
        public List<TradeItemModel> GetChecklistItems(int svId, int dId, int tId)
        {
            var items = new List<TradeItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();

                // 1. SQL 확인을 위한 더미 데이터 체크
                using (var cmdCheck = new SqliteCommand("SELECT ItemId, DisciplineId, SubDisciplineId FROM ChecklistItemTrade WHERE SupervisionTypeId = @SVId AND IsDeleted = 0 LIMIT 5", conn))
                {
                    cmdCheck.Parameters.AddWithValue("@SVId", svId);
                    using (var rCheck = cmdCheck.ExecuteReader())
                    {
                        while (rCheck.Read()) { /* ID 확인 로깅용 */ }
                    }
                }

                // 2. 실제 데이터 조회 쿼리 (이름과 ID를 명확히 구분하여 SELECT)
                string sql = @"
            SELECT 
                ci.ItemId, 
                wt.WorkType, 
                cc.ContentCategoryName, 
                ci.ReviewDetail,
                ci.WorkTypeId,         
                ci.DisciplineId,       
                ci.SupervisionTypeId,
                ci.MainDisciplineId,    -- ChecklistItemTrade 테이블에서 가져옴
                m.MainDisciplineName    -- MainDiscipline 테이블에서 JOIN으로 가져옴
            FROM ChecklistItemTrade ci
            INNER JOIN MainDiscipline m ON ci.MainDisciplineId = m.MainDisciplineId
            LEFT JOIN WorkType wt ON ci.WorkTypeId = wt.Id
            LEFT JOIN ContentCategory cc ON ci.ContentCategoryId = cc.ContentCategoryId
            WHERE ci.SupervisionTypeId = @SVId 
              AND ci.IsDeleted = 0
              AND (ci.ItemId = @TId OR ci.SubDisciplineId = @TId OR ci.DisciplineId = @DId)
            ORDER BY ci.ItemId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    // The single tId value is used for both the ItemId and the SubDisciplineId
                    // comparison. For example, svId 1, dId 4 and tId 9 return items of type 1 that
                    // are item 9, belong to sub-discipline 9, or belong to discipline 4.
                    cmd.Parameters.AddWithValue("@SVId", svId);
                    cmd.Parameters.AddWithValue("@DId", dId);
                    cmd.Parameters.AddWithValue("@TId", tId);

                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // The indexes follow this query's own SELECT list, which differs from
                            // the other overload: WorkTypeId is 4 here and 5 there.
                            // SubDisciplineId and SubDisciplineName are not selected, so they are
                            // not set on these models.
                            items.Add(new TradeItemModel
                            {
                                ItemId = r.GetInt32(0),
                                WorkTypeName = r.IsDBNull(1) ? "" : r.GetString(1),
                                ContentCategoryName = r.IsDBNull(2) ? "" : r.GetString(2),
                                ReviewDetail = r.IsDBNull(3) ? "" : r.GetString(3),

                                // 컬럼 순서에 맞춰 값을 할당합니다.
                                WorkTypeId = r.IsDBNull(4) ? 0 : r.GetInt32(4),
                                DisciplineId = r.IsDBNull(5) ? 0 : r.GetInt32(5),
                                SupervisionTypeId = r.IsDBNull(6) ? 0 : r.GetInt32(6),

                                // 대분류 ID 매핑 (인덱스 7번)
                                MainDisciplineId = r.IsDBNull(7) ? 0 : r.GetInt32(7),

                                // 대분류명 매핑 (인덱스 8번 - 이제 비어있지 않습니다)
                                MainDisciplineName = r.IsDBNull(8) ? "" : r.GetString(8),

                                ResultStatus = 1
                            });
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Writes one trade. A null or non-positive CLTradeId means INSERT, and a positive id means
        /// UPDATE of that row. The new row's id is not read back, so after an insert item.CLTradeId
        /// keeps its old value. SaveTradeWithLogTransaction assigns the generated id when it is
        /// needed.
        /// </summary>
        public bool SaveTradeItem(TradeItemModel item)
        {
            // 날짜 변환 함수 (시/분/초 제거)
            string ToShortDate(string val)
            {
                // Empty or whitespace dates are stored as empty text.
                if (string.IsNullOrWhiteSpace(val)) return "";
                // DateTime.TryParse uses the current culture. A parsable value that carries a time
                // of day is reduced to its yyyy-MM-dd date, and text that does not parse is
                // written as given.
                if (DateTime.TryParse(val, out DateTime d))
                    return d.ToString("yyyy-MM-dd");
                return val;
            }

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // CreatedDate/ModifiedDate를 'yyyy-MM-dd' 형식의 일반 문자열로 저장하도록 문자열을 생성합니다.
                string nowDateShort = DateTime.Now.ToString("yyyy-MM-dd");

                // The INSERT writes today's date as both CreatedDate and ModifiedDate. The UPDATE
                // refreshes only ModifiedDate, so CreatedDate keeps its first value. Both branches
                // write the same fixed Category text.
                string sql;
                // The same null-or-non-positive test is repeated when @CLTradeId is bound below.
                // The two tests must agree, because only the UPDATE text references @CLTradeId.
                if (item.CLTradeId == null || item.CLTradeId <= 0)
                {
                    // 신규 저장 (CLTradeId가 null인 경우)
                    sql = @"INSERT INTO CLTrade (
                ProjectId, DongId, ChecklistItemTradeId, IssuedDate, FloorInfo, Location, 
                Category, IsCompliant, ActionRequired, DocumentNumber, 
                SupervisionTypeId, DisciplineId, SubDisciplineId, 
                WorkTypeId, StandardReference, 
                ContractorInspectionDate, SupervisorInspectionDate, 
                DisciplineManagerName, DisciplineSupervisorName,
                IsDeleted, 
                CreatedDate, -- 생성일
                ModifiedDate -- 초기 수정일
            ) VALUES (
                @ProjectId, @DongId, @ItemId, @IssuedDate, @FloorInfo, @Location, 
                '공종', @Status, @Remark, @DocNum, 
                @SupervisionTypeId, @DisciplineId, @SubDisciplineId, 
                @WorkTypeId, @StandardReference, 
                @ContractorDate, @SupervisorDate, 
                @ManagerName, @AssistantName,
                0, 
                @Today, -- 생성일 저장 (Short Date)
                @Today  -- 수정일 초기 저장 (Short Date)
            );";
                }
                else
                {
                    // 수정 (CLTradeId가 유효한 경우)
                    sql = @"UPDATE CLTrade SET 
                IssuedDate=@IssuedDate, 
                DongId=@DongId, 
                FloorInfo=@FloorInfo, 
                Location=@Location, 
                IsCompliant=@Status, 
                ActionRequired=@Remark, 
                DocumentNumber=@DocNum, 
                SupervisionTypeId=@SupervisionTypeId, 
                DisciplineId=@DisciplineId, 
                SubDisciplineId=@SubDisciplineId,
                WorkTypeId=@WorkTypeId,
                StandardReference=@StandardReference, 
                Category='공종', 
                ContractorInspectionDate=@ContractorDate, 
                SupervisorInspectionDate=@SupervisorDate,
                DisciplineManagerName=@ManagerName,       
                DisciplineSupervisorName=@AssistantName,
                ModifiedDate=@Today -- 수정일 갱신 (Short Date)
            WHERE CLTradeId=@CLTradeId";
                }

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    // 주 키인 CLTradeId가 유효한 경우에만 파라미터를 추가합니다.
                    if (item.CLTradeId != null && item.CLTradeId > 0)
                    {
                        cmd.Parameters.AddWithValue("@CLTradeId", item.CLTradeId.Value);
                    }

                    // @ProjectId and @ItemId are used only by the INSERT, because the UPDATE does
                    // not set ProjectId or ChecklistItemTradeId. An edit therefore never moves a
                    // trade to another project or master item, and one parameter block serves both
                    // SQL texts.
                    cmd.Parameters.AddWithValue("@ProjectId", item.ProjectId);
                    cmd.Parameters.AddWithValue("@DongId", item.DongId);
                    // ItemId is the master checklist item id, and it is stored in the
                    // ChecklistItemTradeId column.
                    cmd.Parameters.AddWithValue("@ItemId", item.ItemId);

                    cmd.Parameters.AddWithValue("@IssuedDate", ToShortDate(item.IssuedDate));
                    cmd.Parameters.AddWithValue("@ContractorDate", ToShortDate(item.ContractorCheckDate));
                    cmd.Parameters.AddWithValue("@SupervisorDate", ToShortDate(item.SupervisorCheckDate));

                    // 생성/수정 시간 파라미터 바인딩
                    cmd.Parameters.AddWithValue("@Today", nowDateShort);

                    // Null text fields are stored as empty strings, so reads return "" whether the
                    // value was null or empty when it was saved.
                    cmd.Parameters.AddWithValue("@FloorInfo", item.FloorInfo ?? "");
                    cmd.Parameters.AddWithValue("@Location", item.Location ?? "");
                    // A null ResultStatus is stored as SQL NULL rather than 0, and the readers in
                    // this class map it back to a null ResultStatus.
                    cmd.Parameters.AddWithValue("@Status", item.ResultStatus ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Remark", item.Remark ?? "");
                    cmd.Parameters.AddWithValue("@DocNum", item.DocumentNumber ?? "");
                    cmd.Parameters.AddWithValue("@SupervisionTypeId", item.SupervisionTypeId);
                    cmd.Parameters.AddWithValue("@DisciplineId", item.DisciplineId);
                    // Ids are bound as they are, so a sub-discipline of 0 is written as 0 and not
                    // as NULL. The tree query treats "IS NULL" and "= 0" alike for that reason.
                    cmd.Parameters.AddWithValue("@SubDisciplineId", item.SubDisciplineId);
                    cmd.Parameters.AddWithValue("@WorkTypeId", item.WorkTypeId);
                    cmd.Parameters.AddWithValue("@StandardReference", item.StandardReference ?? "");

                    cmd.Parameters.AddWithValue("@ManagerName", item.ManagerName ?? "");
                    cmd.Parameters.AddWithValue("@AssistantName", item.AssistantName ?? "");

                    // ExecuteNonQuery returns the number of changed rows, so an UPDATE aimed at an
                    // id that no longer exists returns false.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
        #region [신규 저장 및 일지 연동 로직]

        /// <summary>
        /// Saves a batch of trades in one transaction. When addToLog is true, it also links every
        /// trade in the batch to a single supervision log. That log is chosen by the first item's
        /// project, issued date, dong and DocumentSeq. Either all inserts, updates and mappings
        /// commit, or the whole batch rolls back and the method returns false.
        /// </summary>
        public bool SaveTradeWithLogTransaction(List<TradeItemModel> items, bool addToLog)
        {
            string ToShortDate(string val)
            {
                if (string.IsNullOrWhiteSpace(val)) return "";
                if (DateTime.TryParse(val, out DateTime d))
                    return d.ToString("yyyy-MM-dd");
                return val;
            }

            // A null or empty list returns false before any connection is opened, the same result
            // as a failed save.
            if (items == null || !items.Any()) return false;

            // One date is computed for the whole batch, so every CreatedDate, ModifiedDate and
            // mapping timestamp written by this call carries the same value.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // The new items are collected before any insert, because the loop below gives them
            // ids. After that they could no longer be told apart from the items that were updates.
            var newItems = items.Where(i => i.CLTradeId == null || i.CLTradeId <= 0).ToList(); // 롤백되면 새 ID를 되돌린다

            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // Every command below is created with this transaction. This lets
                // EnsureSupervisionLog and the numbering query see rows inserted earlier in the
                // same batch, and makes the rollback cover them.
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. 공종(CLTrade) 저장 처리
                        foreach (var item in items)
                        {
                            string sqlTrade;
                            if (item.CLTradeId == null || item.CLTradeId <= 0)
                            {
                                // The INSERT ends with "SELECT last_insert_rowid()", so
                                // ExecuteScalar returns the new CLTradeId from this same
                                // connection. Unlike SaveTradeItem, both branches here write
                                // DocumentSeq.
                                sqlTrade = @"INSERT INTO CLTrade (
                                ProjectId, DongId, ChecklistItemTradeId, IssuedDate, FloorInfo, Location, 
                                Category, IsCompliant, ActionRequired, DocumentNumber, DocumentSeq, -- 차수
                                SupervisionTypeId, DisciplineId, SubDisciplineId, WorkTypeId, 
                                StandardReference, ContractorInspectionDate, SupervisorInspectionDate, 
                                DisciplineManagerName, DisciplineSupervisorName, IsDeleted, 
                                CreatedDate, ModifiedDate) 
                            VALUES (
                                @ProjectId, @DongId, @ItemId, @IssuedDate, @FloorInfo, @Location, 
                                '공종', @Status, @Remark, @DocNum, @DocumentSeq, -- 차수
                                @SupervisionTypeId, @DisciplineId, @SubDisciplineId, @WorkTypeId, 
                                @StandardReference, @ContractorDate, @SupervisorDate, 
                                @ManagerName, @AssistantName, 0, 
                                @Today, @Today); 
                            SELECT last_insert_rowid();";
                            }
                            else
                            {
                                // 수정 시에도 DocumentSeq를 UPDATE 쿼리에 포함해야 합니다.
                                sqlTrade = @"UPDATE CLTrade SET 
                                IssuedDate=@IssuedDate, DongId=@DongId, FloorInfo=@FloorInfo, Location=@Location, 
                                IsCompliant=@Status, ActionRequired=@Remark, DocumentNumber=@DocNum, 
                                DocumentSeq=@DocumentSeq, -- 차수
                                SupervisionTypeId=@SupervisionTypeId, DisciplineId=@DisciplineId, 
                                SubDisciplineId=@SubDisciplineId, WorkTypeId=@WorkTypeId, 
                                StandardReference=@StandardReference, Category='공종', 
                                ContractorInspectionDate=@ContractorDate, SupervisorInspectionDate=@SupervisorDate,
                                DisciplineManagerName=@ManagerName, DisciplineSupervisorName=@AssistantName, 
                                ModifiedDate=@Today 
                            WHERE CLTradeId=@CLTradeId";
                            }

                            using (var cmd = new SqliteCommand(sqlTrade, conn, trans))
                            {
                                if (item.CLTradeId != null && item.CLTradeId > 0)
                                    cmd.Parameters.AddWithValue("@CLTradeId", item.CLTradeId.Value);

                                cmd.Parameters.AddWithValue("@ProjectId", item.ProjectId);
                                cmd.Parameters.AddWithValue("@DongId", item.DongId);
                                cmd.Parameters.AddWithValue("@ItemId", item.ItemId);
                                cmd.Parameters.AddWithValue("@IssuedDate", ToShortDate(item.IssuedDate));
                                cmd.Parameters.AddWithValue("@ContractorDate", ToShortDate(item.ContractorCheckDate));
                                cmd.Parameters.AddWithValue("@SupervisorDate", ToShortDate(item.SupervisorCheckDate));
                                cmd.Parameters.AddWithValue("@Today", today);
                                cmd.Parameters.AddWithValue("@FloorInfo", item.FloorInfo ?? "");
                                cmd.Parameters.AddWithValue("@Location", item.Location ?? "");
                                cmd.Parameters.AddWithValue("@Status", item.ResultStatus ?? (object)DBNull.Value);
                                cmd.Parameters.AddWithValue("@Remark", item.Remark ?? "");
                                cmd.Parameters.AddWithValue("@DocNum", item.DocumentNumber ?? "");
                                // DocumentSeq is written as given for inserts and updates alike,
                                // and the first item's value also selects which log
                                // EnsureSupervisionLog uses.
                                cmd.Parameters.AddWithValue("@DocumentSeq", item.DocumentSeq); // 모델의 차수 값을 파라미터로 전달
                                cmd.Parameters.AddWithValue("@SupervisionTypeId", item.SupervisionTypeId);
                                cmd.Parameters.AddWithValue("@DisciplineId", item.DisciplineId);
                                cmd.Parameters.AddWithValue("@SubDisciplineId", item.SubDisciplineId);
                                cmd.Parameters.AddWithValue("@WorkTypeId", item.WorkTypeId);
                                cmd.Parameters.AddWithValue("@StandardReference", item.StandardReference ?? "");
                                cmd.Parameters.AddWithValue("@ManagerName", item.ManagerName ?? "");
                                cmd.Parameters.AddWithValue("@AssistantName", item.AssistantName ?? "");

                                // Updates run as non-queries and keep their id. Inserts store the
                                // returned rowid in the item; an item with a null CLTradeId may
                                // come back holding 57, for example, which the mapping loop then
                                // binds.
                                if (item.CLTradeId != null && item.CLTradeId > 0) cmd.ExecuteNonQuery();
                                else item.CLTradeId = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                        }

                        if (addToLog)
                        {
                            // Only the first item decides the log, so later items with another
                            // date, dong or DocumentSeq are still mapped to that same log. Its
                            // IssuedDate goes through ToShortDate so that the lookup compares the
                            // same text the trade rows were saved with.
                            var firstItem = items.First();

                            // 2. 일지 식별: 날짜, 동, 그리고 '차수(DocumentSeq)'까지 체크하여 일지를 확보합니다.
                            int logId = EnsureSupervisionLog(conn, trans, firstItem.ProjectId, ToShortDate(firstItem.IssuedDate), firstItem.DongId, firstItem.DocumentSeq);

                            // 3. 매핑 테이블 삽입
                            foreach (var item in items)
                            {
                                // INSERT OR IGNORE skips any row that would break a constraint of
                                // SupervisionLogCLTrade instead of aborting the whole transaction.
                                string sqlMap = @"INSERT OR IGNORE INTO SupervisionLogCLTrade 
                                          (SupervisionLogId, CLTradeId, FloorInfo, Location, IsDeleted, CreatedAt, UpdatedAt) 
                                          VALUES (@LogId, @TradeId, @Floor, @Loc, 0, @Today, @Today)";
                                using (var cmdMap = new SqliteCommand(sqlMap, conn, trans))
                                {
                                    cmdMap.Parameters.AddWithValue("@LogId", logId);
                                    cmdMap.Parameters.AddWithValue("@TradeId", item.CLTradeId);
                                    // Floor and location are copied into the mapping row, and the
                                    // log list reads them from there. Changing only the trade
                                    // afterwards does not change what the log shows.
                                    cmdMap.Parameters.AddWithValue("@Floor", item.FloorInfo ?? "");
                                    cmdMap.Parameters.AddWithValue("@Loc", item.Location ?? "");
                                    cmdMap.Parameters.AddWithValue("@Today", today);
                                    cmdMap.ExecuteNonQuery();
                                }
                            }
                        }

                        // Commit runs only after every trade and mapping has succeeded, so true
                        // means both parts are stored.
                        trans.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        // The rollback undoes every insert, update and mapping made by this call,
                        // including a log that EnsureSupervisionLog created during it.
                        trans.Rollback();
                        // Clearing the assigned ids keeps the in-memory items in step with the
                        // rolled-back database, so a retry inserts them again instead of updating
                        // rows that were never kept.
                        foreach (var item in newItems) item.CLTradeId = null;
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// 일지 존재 확인 로직
        /// </summary>
        private int EnsureSupervisionLog(SqliteConnection conn, SqliteTransaction trans, int projectId, string date, int dongId, int documentSeq)
        {
            // 1. 존재 여부 확인 쿼리
            string sqlCheck = @"SELECT LogId FROM SupervisionLog 
                        WHERE ProjectId = @pId 
                          AND IssuedDate = @date 
                          AND DongId = @dongId 
                          AND DocumentSeq = @seq 
                          AND IsDeleted = 0 
                        LIMIT 1";

            // Finds the non-deleted log for this exact project, date text, dong and DocumentSeq,
            // or creates one. Both steps run on the caller's connection and transaction, so a log
            // created here rolls back with the caller's work. Callers pass the date in the same
            // yyyy-MM-dd form the logs are stored with.
            using (var cmdCheck = new SqliteCommand(sqlCheck, conn, trans))
            {
                cmdCheck.Parameters.AddWithValue("@pId", projectId);
                cmdCheck.Parameters.AddWithValue("@date", date);
                cmdCheck.Parameters.AddWithValue("@dongId", dongId);
                cmdCheck.Parameters.AddWithValue("@seq", documentSeq);

                object existingId = cmdCheck.ExecuteScalar();
                // ExecuteScalar gives null when no row matches and DBNull when the matched LogId
                // is NULL. Both cases fall through to creating a new log.
                if (existingId != null && existingId != DBNull.Value)
                {
                    return Convert.ToInt32(existingId); // 일지가 있으면 기존 ID 반환
                }
            }

            // 2. 일지가 없으면 신규 생성 (DocumentSeq 포함)
            string category = "일지";
            // The number is generated inside the same transaction, so logs inserted earlier in it
            // are already counted. If the project's highest log number ends in 004, for example,
            // this log gets 005.
            string newDocNum = GenerateLogDocumentNumber(projectId, category, conn, trans);

            // CreatedAt is filled by SQLite's datetime('now','localtime'), which yields date and
            // time text, not the yyyy-MM-dd string the C# code uses elsewhere. Weather, notes and
            // the other log fields are not part of this INSERT.
            string sqlIns = @"INSERT INTO SupervisionLog (
                            ProjectId, IssuedDate, DongId, DocumentSeq, 
                            DocumentNumber, Category, CreatedAt, IsDeleted
                        ) VALUES (
                            @pId, @date, @dongId, @seq, 
                            @docNum, @category, datetime('now', 'localtime'), 0
                        );
                        SELECT last_insert_rowid();";

            using (var cmdIns = new SqliteCommand(sqlIns, conn, trans))
            {
                cmdIns.Parameters.AddWithValue("@pId", projectId);
                cmdIns.Parameters.AddWithValue("@date", date);
                cmdIns.Parameters.AddWithValue("@dongId", dongId);
                cmdIns.Parameters.AddWithValue("@seq", documentSeq);
                cmdIns.Parameters.AddWithValue("@docNum", newDocNum);
                cmdIns.Parameters.AddWithValue("@category", category);

                // last_insert_rowid on this same connection returns the LogId just inserted.
                return Convert.ToInt32(cmdIns.ExecuteScalar());
            }
        }

        /// <summary>
        /// 아직 일지에 연결되지 않은 업무 그룹(날짜, 공종, 동별)을 가져옵니다.
        /// </summary>
        public List<TradeGroupModel> GetUnmappedTradeGroups(int projectId)
        {
            // Groups the project's non-deleted trades that have no live mapping. A group is one
            // issued date, discipline and sub-discipline, and it carries its row count and its
            // trade ids. The inner JOIN on Discipline leaves out trades without a matching
            // discipline. On any exception the method returns the groups built so far, which is an
            // empty list if the query itself failed.
            var groups = new List<TradeGroupModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                try
                {
                    // The NOT IN subquery counts mapping rows with IsDeleted NULL as live, just
                    // like 0. A trade whose mappings are all soft-deleted therefore appears here
                    // again.
                    conn.Open();
                    // 공종 정보(DisciplineName)와 소공종 정보(SubDisciplineName)를 JOIN하여 가져옵니다.
                    string sql = @"
                SELECT 
                    ct.IssuedDate,
                    ct.DisciplineId,
                    d.DisciplineName,
                    ct.SubDisciplineId,
                    IFNULL(sd.SubDisciplineName, '') as SubDisciplineName,
                    COUNT(*) as ItemCount,
                    GROUP_CONCAT(ct.CLTradeId) as TradeIds
                FROM CLTrade ct
                JOIN Discipline d ON ct.DisciplineId = d.DisciplineId
                LEFT JOIN SubDiscipline sd ON ct.SubDisciplineId = sd.SubDisciplineId
                WHERE ct.ProjectId = @ProjectId 
                  AND ct.IsDeleted = 0
                  AND ct.CLTradeId NOT IN (
                      SELECT CLTradeId FROM SupervisionLogCLTrade 
                      WHERE IsDeleted = 0 OR IsDeleted IS NULL
                  )
                GROUP BY ct.IssuedDate, ct.DisciplineId, ct.SubDisciplineId
                ORDER BY ct.IssuedDate DESC, d.DisciplineName ASC";
                                                                    

                    using (var cmd = new SqliteCommand(sql, conn))
                    {
                        cmd.Parameters.AddWithValue("@ProjectId", projectId);
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // GROUP_CONCAT joins the ids with commas, and Split with int.Parse
                                // turns them back into a list: "12,15,18" becomes 12, 15 and 18.
                                // The query does not fix the order of ids inside a group. IFNULL
                                // in the query keeps SubDisciplineName non-NULL for GetString.
                                groups.Add(new TradeGroupModel
                                {
                                    IssuedDate = reader.GetString(0),
                                    DisciplineId = reader.GetInt32(1),
                                    DisciplineName = reader.GetString(2),
                                    SubDisciplineId = reader.IsDBNull(3) ? 0 : reader.GetInt32(3),
                                    SubDisciplineName = reader.GetString(4),
                                    ItemCount = reader.GetInt32(5),
                                    TradeIdList = reader.GetString(6).Split(',').Select(id => int.Parse(id)).ToList()
                                });
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // 에러 발생 시 빈 리스트 반환
                }
            }
            return groups;
        }

        /// <summary>
        /// Creates or reuses logs and links trade groups to them, all in one transaction. With no
        /// groups, it only makes sure a log exists for manualDate with dong 0 and DocumentSeq 1.
        /// Otherwise manualDate is not used, and each group's own date, dong and DocumentSeq pick
        /// its log. If any step throws, nothing is kept and the method returns false.
        /// </summary>
        public bool CreateLogWithMapping(int projectId, string manualDate, List<TradeGroupModel> selectedGroups)
        {
            // This date stamps CreatedAt and UpdatedAt of every mapping written by this call.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. 빈 일지 생성만 요청된 경우 (selectedGroups가 없음)
                        if (selectedGroups == null || !selectedGroups.Any())
                        {
                            // Because dong 0 and DocumentSeq 1 are fixed, repeated calls for the
                            // same date reuse one log instead of creating another.
                            EnsureSupervisionLog(conn, trans, projectId, manualDate, 0, 1);
                        }
                        else
                        {
                            foreach (var group in selectedGroups)
                            {
                                // 2. 각 그룹(날짜/동/차수)별로 일지 확보
                                int logId = EnsureSupervisionLog(conn, trans, projectId, group.IssuedDate, group.DongId, group.DocumentSeq);

                                // For each trade, an existing mapping to this same log is
                                // hard-deleted before a fresh one is inserted. Repeating the call
                                // therefore leaves one mapping per log and trade, while mappings
                                // to other logs stay untouched.
                                foreach (int tradeId in group.TradeIdList)
                                {
                                    // 기존 매핑 삭제
                                    using (var cmdDel = new SqliteCommand("DELETE FROM SupervisionLogCLTrade WHERE SupervisionLogId=@LogId AND CLTradeId=@TradeId", conn, trans))
                                    {
                                        cmdDel.Parameters.AddWithValue("@LogId", logId);
                                        cmdDel.Parameters.AddWithValue("@TradeId", tradeId);
                                        cmdDel.ExecuteNonQuery();
                                    }

                                    // 신규 매핑 삽입
                                    string sqlMap = @"
                                INSERT INTO SupervisionLogCLTrade 
                                (SupervisionLogId, CLTradeId, FloorInfo, Location, IsDeleted, CreatedAt, UpdatedAt) 
                                SELECT @LogId, CLTradeId, FloorInfo, Location, 0, @Today, @Today
                                FROM CLTrade 
                                WHERE CLTradeId = @TradeId AND IsDeleted = 0";

                                    // The INSERT ... SELECT copies FloorInfo and Location from the
                                    // trade row. It inserts nothing when the trade is missing or
                                    // soft-deleted, so such an id is skipped without an error.
                                    using (var cmdMap = new SqliteCommand(sqlMap, conn, trans))
                                    {
                                        cmdMap.Parameters.AddWithValue("@LogId", logId);
                                        cmdMap.Parameters.AddWithValue("@TradeId", tradeId);
                                        cmdMap.Parameters.AddWithValue("@Today", today);
                                        cmdMap.ExecuteNonQuery();
                                    }
                                }
                            }
                        }
                        trans.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// 특정 동의 지상/지하 층수 정보를 조회합니다.
        /// </summary>
        public DongInfoModel GetDongDetail(int dongId)
        {
            // Returns null when no DongInfo row has this id. The query does not test IsDeleted, so
            // a deleted dong is still returned. The two floor counts are read with GetInt32 and
            // are expected to be integers.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // CLTrade 테이블이 아닌 DongInfo 테이블에서 정보를 가져옵니다.
                string sql = @"SELECT DongId, DongName, BasementFloors, GroundFloors 
                       FROM DongInfo 
                       WHERE DongId = @DongId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@DongId", dongId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new DongInfoModel
                            {
                                DongId = reader.GetInt32(0),
                                DongName = reader.GetString(1),
                                BasementFloors = reader.GetInt32(2), // 지하 층수
                                GroundFloors = reader.GetInt32(3)    // 지상 층수
                            };
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Marks the trade deleted but keeps the row and its mappings. Readers that test the
        /// trade's IsDeleted then hide it. Returns false only when no row has that id; deleting an
        /// already deleted trade still returns true, because the UPDATE matches it.
        /// </summary>
        public bool DeleteTradeItem(int clTradeId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "UPDATE CLTrade SET IsDeleted = 1 WHERE CLTradeId = @id";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", clTradeId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Returns the name of a non-deleted supervision type. It returns null when the id is
        /// unknown, when the type is deleted, or when any exception occurs.
        /// </summary>
        public string GetSupervisionTypeName(int typeId)
        {
            // 실제 테이블명 SupervisionType 및 컬럼명 Id 확인
            string query = "SELECT SupervisionType FROM SupervisionType WHERE Id = @id AND IsDeleted = 0";
            try
            {
                using (var conn = new SqliteConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = new SqliteCommand(query, conn))
                    {
                        cmd.Parameters.AddWithValue("@id", typeId);
                        var result = cmd.ExecuteScalar();
                        if (result != null) return result.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return null; // 못 찾았을 때 ViewModel에서 자동 조회를 시도하도록 null 반환
        }
        /// <summary>
        /// Takes the contractor with the lowest Id in the project, the same choice as the subquery
        /// in GetTradeItemsByProjectId. When the project has none, ExecuteScalarQuery returns null
        /// and the fixed placeholder text is returned instead.
        /// </summary>
        public string GetContractorResponsiblePerson(int projectId)
        {
            return ExecuteScalarQuery(@"
        SELECT ResponsiblePerson 
        FROM Contractors 
        WHERE ProjectId = @pId AND IsDeleted = 0 
        ORDER BY Id LIMIT 1", projectId) ?? "정보 없음";
        }
        /// <summary>
        /// Returns every MainDiscipline name, deleted ones included, in whatever order SQLite
        /// yields them, since the query has no IsDeleted filter and no ORDER BY.
        /// </summary>
        public List<string> GetMainCategoryNames()
        {
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT MainDisciplineName FROM MainDiscipline";
                using (var cmd = new SqliteCommand(sql, conn))
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the DisciplineId of the first row with exactly this name, or 0 when no row
        /// matches.
        /// </summary>
        public int GetDisciplineIdByName(string name)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                var cmd = new SqliteCommand("SELECT DisciplineId FROM Discipline WHERE DisciplineName = @name", conn);
                cmd.Parameters.AddWithValue("@name", name);
                var result = cmd.ExecuteScalar();
                return result != null ? Convert.ToInt32(result) : 0;
            }
        }
        /// <summary>
        /// Takes manager names from DisciplineManagers rows whose contractor belongs to the project
        /// and is not deleted. DISTINCT collapses managers who share a name into one entry.
        /// </summary>
        public List<string> GetDisciplineManagers(int projectId)
        {
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // Contractors 테이블과 JOIN하여 해당 ProjectId의 담당자만 조회
                string sql = @"
        SELECT DISTINCT ManagerName 
        FROM DisciplineManagers 
        WHERE ContractorId IN (SELECT Id FROM Contractors WHERE ProjectId = @pId AND IsDeleted = 0)
          AND IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) { list.Add(reader.GetString(0)); }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Uses the same lowest-Id rule as the supervisor subquery in GetTradeItemsByProjectId, and
        /// the same placeholder when the project has no supervisor.
        /// </summary>
        public string GetSupervisorName(int projectId)
        {
            return ExecuteScalarQuery(@"
        SELECT ResponsiblePerson 
        FROM Supervisors 
        WHERE ProjectId = @pId AND IsDeleted = 0 
        ORDER BY Id LIMIT 1", projectId) ?? "정보 없음";
        }

        /// <summary>
        /// Filters DisciplineSupervisors by ProjectId directly, whereas GetDisciplineManagers goes
        /// through Contractors. Names are de-duplicated by DISTINCT.
        /// </summary>
        public List<string> GetDisciplineSupervisors(int projectId)
        {
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // ProjectId 직접 필터링으로 조회 효율 증대
                string sql = @"
        SELECT DISTINCT SupervisorName 
        FROM DisciplineSupervisors 
        WHERE ProjectId = @pId AND IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) { list.Add(reader.GetString(0)); }
                    }
                }
            }
            return list;
        }

        private string ExecuteScalarQuery(string sql, int pId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                var cmd = new SqliteCommand(sql, conn);
                cmd.Parameters.AddWithValue("@pId", pId);
                return cmd.ExecuteScalar()?.ToString();
            }
        }

        /// <summary>
        /// Builds a three-level tree from the master checklist items: main discipline, then
        /// discipline, then sub-discipline. It also marks which leaves already have trades in the
        /// project. Count is not a number of trades: a leaf counts 1 when any non-deleted trade
        /// exists for it, and each parent sums its children. A parent's Count is therefore the
        /// number of its leaves that have data.
        /// </summary>
        public List<TradeTreeItem> GetTradeTreeMastersWithCount(int projectId)
        {
            var roots = new List<TradeTreeItem>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // Many master items can share one discipline and sub-discipline, so the query
                // returns repeated rows, and the name lookups below merge them into one node. A
                // main discipline with no items still yields one row with empty discipline text,
                // so it appears as a root with no children.
                string sql = @"
    SELECT 
        m.MainDisciplineName,
        IFNULL(d.DisciplineName, '') AS DisciplineName,
        IFNULL(sd.SubDisciplineName, '') AS SubName,
        IFNULL(d.DisciplineId, 0) AS DisciplineId,
        IFNULL(sd.SubDisciplineId, 0) AS SubDisciplineId,
        CASE 
            WHEN sd.SubDisciplineId > 0 THEN
                EXISTS (SELECT 1 FROM CLTrade WHERE ProjectId = @projectId AND SubDisciplineId = sd.SubDisciplineId AND IsDeleted = 0)
            ELSE
                EXISTS (SELECT 1 FROM CLTrade WHERE ProjectId = @projectId AND DisciplineId = d.DisciplineId AND (SubDisciplineId IS NULL OR SubDisciplineId = 0) AND IsDeleted = 0)
        END AS HasData
    FROM MainDiscipline m
    LEFT JOIN ChecklistItemTrade ct ON m.MainDisciplineId = ct.MainDisciplineId
    LEFT JOIN Discipline d ON ct.DisciplineId = d.DisciplineId
    LEFT JOIN SubDiscipline sd ON ct.SubDisciplineId = sd.SubDisciplineId
    WHERE m.IsDeleted = 0 
      AND (d.IsDeleted = 0 OR d.IsDeleted IS NULL)
    ORDER BY m.MainDisciplineId, d.DisciplineId, sd.SubDisciplineId";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@projectId", projectId);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            string mainName = r.GetString(0);
                            string midName = r.GetString(1);
                            string subName = r.GetString(2);
                            int disId = r.GetInt32(3);
                            // IFNULL in the query makes these ids 0 when the join found nothing,
                            // so GetInt32 always has a value to read.
                            int subId = r.GetInt32(4);
                            // EXISTS yields 0 or 1, which GetBoolean reads as false or true.
                            bool hasData = r.GetBoolean(5);

                            // Nodes are matched by name, not by id. Two entries with the same name
                            // at one level merge into a single node, and that node's Id comes from
                            // the first row that created it.
                            var root = roots.FirstOrDefault(x => x.Name == mainName);
                            if (root == null)
                            {
                                root = new TradeTreeItem { Name = mainName, SubItems = new ObservableCollection<TradeTreeItem>() };
                                roots.Add(root);
                            }

                            // Empty discipline text comes from a main discipline without checklist
                            // items, so no child node is added for it.
                            if (!string.IsNullOrEmpty(midName))
                            {
                                var mid = root.SubItems.FirstOrDefault(x => x.Name == midName);
                                if (mid == null)
                                {
                                    mid = new TradeTreeItem { Name = midName, Id = disId, SubItems = new ObservableCollection<TradeTreeItem>() };
                                    root.SubItems.Add(mid);
                                }

                                if (!string.IsNullOrWhiteSpace(subName))
                                {
                                    var sub = mid.SubItems.FirstOrDefault(x => x.Name == subName);
                                    if (sub == null)
                                    {
                                        sub = new TradeTreeItem { Name = subName, Id = subId };
                                        mid.SubItems.Add(sub);
                                    }
                                    // Count is only ever set to 1 and never reset, so once any
                                    // duplicate row reports data the leaf stays marked.
                                    if (hasData) sub.Count = 1;
                                }
                                else
                                {
                                    // A row without a sub-discipline marks the discipline itself.
                                    // This value survives only when the discipline ends up with no
                                    // sub-discipline children, because the loop below otherwise
                                    // replaces it with the children's sum.
                                    if (hasData) mid.Count = 1;
                                }
                            }
                        }

                        // The discipline sums run before the root sum, so the root adds up
                        // finished values. Example: discipline A has leaves with counts 1, 0 and
                        // 1, and discipline B has no children but count 1. That gives A = 2 and
                        // the root 3.
                        foreach (var root in roots)
                        {
                            foreach (var mid in root.SubItems)
                            {
                                if (mid.SubItems.Any())
                                    mid.Count = mid.SubItems.Sum(s => s.Count);
                            }
                            root.Count = root.SubItems.Sum(m => m.Count);
                        }
                        return roots;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the project's non-deleted dongs, sorted by DongName and not by id.
        /// </summary>
        public List<DongInfoModel> GetDongsByProjectId(int projectId)
        {
            var dongs = new List<DongInfoModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // 삭제되지 않은 동만 조회
                string sql = "SELECT DongId, ProjectId, DongName FROM DongInfo WHERE ProjectId = @ProjectId AND IsDeleted = 0 ORDER BY DongName";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            dongs.Add(new DongInfoModel
                            {
                                DongId = reader.GetInt32(0),
                                ProjectId = reader.GetInt32(1),
                                DongName = reader.GetString(2)
                            });
                        }
                    }
                }
            }
            return dongs;
        }
        /// <summary>
        /// Returns master items for a supervision type and discipline as ChecklistItemTrade
        /// objects. The sub-discipline condition and its parameter are added together, and only for
        /// a positive value, so null or 0 returns items of every sub-discipline. The
        /// SupervisionType and WorkType properties receive ids here, not names.
        /// </summary>
        public List<ChecklistItemTrade> GetMasterItemsForSelect(int supervisionTypeId, int disciplineId, int? subDisciplineId = null)
        {
            var items = new List<ChecklistItemTrade>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // 필수 조건: 방안 유형과 공종이 일치하는 항목
                string sql = @"
SELECT 
    ci.ItemId, 
    ci.SupervisionTypeId, 
    ci.DisciplineId, 
    ci.SubDisciplineId, 
    ci.WorkTypeId, 
    cc.ContentCategoryName, 
    ci.ReviewDetail
FROM ChecklistItemTrade ci
LEFT JOIN ContentCategory cc ON ci.ContentCategoryId = cc.ContentCategoryId
WHERE ci.SupervisionTypeId = @svId 
  AND ci.DisciplineId = @dId 
  AND ci.IsDeleted = 0";
                // 소공종이 지정된 경우 추가 필터
                if (subDisciplineId.HasValue && subDisciplineId.Value > 0)
                {
                    // The SQL text and the parameter list are extended under the same condition,
                    // so @subId is bound exactly when the SQL references it.
                    sql += " AND ci.SubDisciplineId = @subId";
                }

                // ORDER BY is appended last, after the optional filter, so the SQL stays valid
                // with or without the extra condition.
                sql += " ORDER BY ci.ItemId ASC";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@svId", supervisionTypeId);
                    cmd.Parameters.AddWithValue("@dId", disciplineId);
                    if (subDisciplineId.HasValue && subDisciplineId.Value > 0)
                    {
                        cmd.Parameters.AddWithValue("@subId", subDisciplineId.Value);
                    }

                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            items.Add(new ChecklistItemTrade
                            {
                                ItemId = r.GetInt32(0),
                                SupervisionType = r.IsDBNull(1) ? 0 : r.GetInt32(1),
                                DisciplineId = r.IsDBNull(2) ? 0 : r.GetInt32(2),
                                SubDisciplineId = r.IsDBNull(3) ? 0 : r.GetInt32(3),
                                WorkType = r.IsDBNull(4) ? 0 : r.GetInt32(4),
                                CategoryName = r.IsDBNull(5) ? "" : r.GetString(5),
                                ReviewDetail = r.IsDBNull(6) ? "" : r.GetString(6)
                            });
                        }
                    }
                }
            }
            return items;
        }
        /// <summary>
        /// Returns 0 both for an unknown project and for a project whose SupervisionTypeId is NULL,
        /// so 0 stands for "none".
        /// </summary>
        public int GetSupervisionTypeIdByProjectId(int projectId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = new SqliteCommand("SELECT SupervisionTypeId FROM Projects WHERE ProjectId = @pId", conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    var result = cmd.ExecuteScalar();
                    return result != null && result != DBNull.Value ? Convert.ToInt32(result) : 0;
                }
            }
        }
        /// <summary>
        /// Returns empty text for an unknown id. The query does not test IsDeleted, so a deleted
        /// dong's name is still returned.
        /// </summary>
        public string GetDongNameById(int dongId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT DongName FROM DongInfo WHERE DongId = @id LIMIT 1";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@id", dongId);
                    return cmd.ExecuteScalar()?.ToString() ?? "";
                }
            }
        }

        /// <summary>
        /// Lists the trades mapped to a log, skipping soft-deleted mappings and trades. A
        /// discipline "A" with sub-discipline "B" displays as "A / B", and without a sub-discipline
        /// as just "A". CheckItemName joins work type and content category with " &gt; " and keeps
        /// that separator even when one side is empty. CheckResult is the master item's
        /// ReviewDetail, not a result stored on the trade.
        /// </summary>
        public List<SupervisionLogEditViewModel.LinkedTradeDto> GetLinkedTrades(int logId)
        {
            var list = new List<SupervisionLogEditViewModel.LinkedTradeDto>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // CLTrade 테이블과 ChecklistItemTrade 테이블을 조인하여 실제 점검 항목명 포함
                string sql = @"
    SELECT 
        CASE 
            WHEN sd.SubDisciplineName IS NULL OR sd.SubDisciplineName = '' 
            THEN IFNULL(d.DisciplineName, '')
            ELSE IFNULL(d.DisciplineName, '') || ' / ' || sd.SubDisciplineName 
        END as DisciplineDisplay,
        IFNULL(w.WorkType, '') || ' > ' || IFNULL(cc.ContentCategoryName, '') as CheckItemName,
        IFNULL(cit.ReviewDetail, '') as CheckResult,
        t.CLTradeId,
        IFNULL(w.WorkType, '') as WorkType,
        t.DongId  -- CLTrade 테이블의 동 ID
    FROM SupervisionLogCLTrade slct
    JOIN CLTrade t ON slct.CLTradeId = t.CLTradeId
    LEFT JOIN Discipline d ON t.DisciplineId = d.DisciplineId
    LEFT JOIN SubDiscipline sd ON t.SubDisciplineId = sd.SubDisciplineId
    LEFT JOIN WorkType w ON t.WorkTypeId = w.Id
    LEFT JOIN ChecklistItemTrade cit ON t.ChecklistItemTradeId = cit.ItemId
    LEFT JOIN ContentCategory cc ON cit.ContentCategoryId = cc.ContentCategoryId
    WHERE slct.SupervisionLogId = @logId 
      AND t.IsDeleted = 0 
      AND slct.IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@logId", logId);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            list.Add(new SupervisionLogEditViewModel.LinkedTradeDto
                            {
                                DisciplineDisplay = r.IsDBNull(0) ? "" : r.GetString(0),
                                CheckItemName = r.IsDBNull(1) ? "" : r.GetString(1),
                                CheckResult = r.IsDBNull(2) ? "" : r.GetString(2),
                                CLTradeId = r.GetInt32(3),
                                WorkType = r.IsDBNull(4) ? "" : r.GetString(4),
                                DongId = r.IsDBNull(5) ? 0 : r.GetInt32(5)
                            });
                        }
                    }
                }
            }
            return list;
        }


        /// <summary>
        /// Reads the free-text trade rows stored against a log in UserCLTrade. These rows are
        /// separate from CLTrade, and DeleteSupervisionLog soft-deletes them together with their
        /// log.
        /// </summary>
        public List<SupervisionLogEditViewModel.UserTradeModel> GetUserTrades(int logId)
        {
            var list = new List<SupervisionLogEditViewModel.UserTradeModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = @"
            SELECT DisciplineAndSub, WorkAndCategory, ReviewDetail 
            FROM UserCLTrade 
            WHERE LogId = @logId AND IsDeleted = 0";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@logId", logId);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            list.Add(new SupervisionLogEditViewModel.UserTradeModel
                            {
                                DisciplineAndSub = r.IsDBNull(0) ? "" : r.GetString(0),
                                WorkAndCategory = r.IsDBNull(1) ? "" : r.GetString(1),
                                ReviewDetail = r.IsDBNull(2) ? "" : r.GetString(2)
                            });
                        }
                    }
                }
            }
            return list;
        }

        // WeatherInfo DB 테이블의 스카이 컨디션 문자열 전체를 반환
        public List<string> GetWeatherList()
        {
            // Returns every SkyCondition in WeatherId order. NULL entries are kept as empty
            // strings, so list positions still follow the table rows.
            var list = new List<string>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                string sql = "SELECT SkyCondition FROM WeatherInfo ORDER BY WeatherId";
                using (var cmd = new SqliteCommand(sql, conn))
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        list.Add(r.IsDBNull(0) ? "" : r.GetString(0));
                    }
                }
            }
            return list;
        }





        /// <summary>
        /// Builds one summary row per non-deleted log of the project, newest IssuedDate first. The
        /// first two CTEs de-duplicate discipline and sub-discipline names per log through live
        /// mappings to live trades, and the final SELECT joins those names with ", ". Floors and
        /// locations come from the mapping rows themselves, de-duplicated with
        /// GROUP_CONCAT(DISTINCT ...), which uses a plain comma.
        /// </summary>
        public List<LogItemModel> GetSupervisionLogList(int projectId)
        {
            var list = new List<LogItemModel>();
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // Example: a log mapped to three trades in disciplines A, A and B shows "A, B".
                // Mappings with floors X and Y give the floor text "X,Y". A log with no mappings
                // gets empty text through IFNULL.
                string sql = @"
WITH DistinctDisciplines AS (
    SELECT slc.SupervisionLogId AS LogId, d.DisciplineName
    FROM SupervisionLogCLTrade slc
    JOIN CLTrade ct ON slc.CLTradeId = ct.CLTradeId AND ct.IsDeleted = 0
    JOIN Discipline d ON ct.DisciplineId = d.DisciplineId
    WHERE slc.IsDeleted = 0
    GROUP BY slc.SupervisionLogId, d.DisciplineName
),
DistinctSubDisciplines AS (
    SELECT slc.SupervisionLogId AS LogId, sd.SubDisciplineName
    FROM SupervisionLogCLTrade slc
    JOIN CLTrade ct ON slc.CLTradeId = ct.CLTradeId AND ct.IsDeleted = 0
    JOIN SubDiscipline sd ON ct.SubDisciplineId = sd.SubDisciplineId
    WHERE slc.IsDeleted = 0
    GROUP BY slc.SupervisionLogId, sd.SubDisciplineName
),
LogLocationInfo AS (
    SELECT 
        SupervisionLogId AS LogId,
        GROUP_CONCAT(DISTINCT FloorInfo) AS Floors,
        GROUP_CONCAT(DISTINCT Location) AS Locations
    FROM SupervisionLogCLTrade
    WHERE IsDeleted = 0
    GROUP BY SupervisionLogId
)
SELECT 
    sl.LogId, sl.IssuedDate, sl.Weather, sl.SpecialNote,
    sl.IssueAndAction, sl.DocumentNumber, sl.DocumentSeq,
    IFNULL((SELECT GROUP_CONCAT(d.DisciplineName, ', ') FROM DistinctDisciplines d WHERE d.LogId = sl.LogId), '') AS DisciplineNames,
    IFNULL((SELECT GROUP_CONCAT(sd.SubDisciplineName, ', ') FROM DistinctSubDisciplines sd WHERE sd.LogId = sl.LogId), '') AS SubDisciplineNames,
    IFNULL(loc.Floors, '') AS FloorInfo,
    IFNULL(loc.Locations, '') AS Location,
    sl.DongId  -- 11번째 컬럼 DongId
FROM SupervisionLog sl
LEFT JOIN LogLocationInfo loc ON sl.LogId = loc.LogId 
WHERE sl.ProjectId = @ProjectId AND sl.IsDeleted = 0
ORDER BY sl.IssuedDate DESC;";

                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@ProjectId", projectId);
                    using (var r = cmd.ExecuteReader())
                    {
                        while (r.Read())
                        {
                            // Indexes 0 to 11 follow the final SELECT list only; the CTE columns
                            // do not count.
                            list.Add(new LogItemModel
                            {
                                LogId = r.GetInt32(0),
                                IssuedDate = r.IsDBNull(1) ? "" : r.GetString(1),
                                Weather = r.IsDBNull(2) ? "" : r.GetString(2),
                                SpecialNote = r.IsDBNull(3) ? "" : r.GetString(3),
                                IssueAndAction = r.IsDBNull(4) ? "" : r.GetString(4),
                                DocumentNumber = r.IsDBNull(5) ? "" : r.GetString(5),
                                DocumentSeq = r.IsDBNull(6) ? 0 : r.GetInt32(6),
                                DisciplineName = r.IsDBNull(7) ? "" : r.GetString(7),
                                SubDisciplineName = r.IsDBNull(8) ? "" : r.GetString(8),
                                FloorInfo = r.IsDBNull(9) ? "" : r.GetString(9),
                                Location = r.IsDBNull(10) ? "" : r.GetString(10),
                                DongId = r.IsDBNull(11) ? 0 : r.GetInt32(11) // 11번째 인덱스 매핑
                            });
                        }
                    }
                }
            }
            return list;
        }





        /// <summary>
        /// Overwrites a trade's document number and DocumentSeq without touching ModifiedDate or
        /// IsDeleted. There is no return value, so an unknown id changes nothing and raises no
        /// error.
        /// </summary>
        public void UpdateTradeDocumentOrder(int clTradeId, string docNumber, int docSeq)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
        UPDATE CLTrade 
        SET DocumentNumber = @docNum, 
            DocumentSeq = @docSeq 
        WHERE CLTradeId = @id";

                    cmd.Parameters.AddWithValue("@docNum", docNumber);
                    cmd.Parameters.AddWithValue("@docSeq", docSeq);
                    cmd.Parameters.AddWithValue("@id", clTradeId);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// DB의 '일지' 데이터를 조회하여 다음 순번의 일지 번호를 생성합니다.
        /// 형식: [분양사명]-[분류]-[일련번호3자리] (예: PFX-일지-001)
        /// </summary>
        public string GenerateLogDocumentNumber(int projectId, string category)
        {
            // Opens a private connection and passes a null transaction, so it only sees committed
            // logs. Work that runs inside a transaction calls the four-argument overload with that
            // transaction instead.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                return GenerateLogDocumentNumber(projectId, category, conn, null);
            }
        }

        /// <summary>
        /// Builds "prefix-category-NNN", taking the prefix from the first Setup row's
        /// DocumentNumberPrefix, or "NON" when Setup has no row. The next number is one more than
        /// the trailing number of the highest matching log number in the project, with deleted logs
        /// included. For example, the last "P-C-012" gives "P-C-013", and no match gives 001.
        /// </summary>
        public string GenerateLogDocumentNumber(int projectId, string category, SqliteConnection conn, SqliteTransaction trans)
        {
            // 1. 설정의 분양사 접두어(Prefix) 가져오기
            string prefix = "";
            using (var cmdPrefix = new SqliteCommand(@"SELECT DocumentNumberPrefix FROM Setup LIMIT 1", conn, trans))
            {
                cmdPrefix.Parameters.AddWithValue("@pId", projectId);
                prefix = cmdPrefix.ExecuteScalar()?.ToString() ?? "NON";
            }

            // 2. DB에서 해당 프로젝트 + 접두어 + 분류(일지)별 최신 번호 조회
            string pattern = $"{prefix}-{category}-%";
            string sql = @"SELECT DocumentNumber FROM SupervisionLog 
                      WHERE DocumentNumber LIKE @pattern 
                        AND ProjectId = @pId 
                      ORDER BY DocumentNumber DESC LIMIT 1";

            // nextSeq starts at 1, so the first log for a prefix and category becomes 001.
            int nextSeq = 1;
            using (var cmd = new SqliteCommand(sql, conn, trans))
            {
                cmd.Parameters.AddWithValue("@pattern", pattern);
                cmd.Parameters.AddWithValue("@pId", projectId);

                // The highest number is chosen by text order, which matches numeric order while
                // all the numbers share the same three-digit width.
                string lastNum = cmd.ExecuteScalar()?.ToString();
                if (!string.IsNullOrEmpty(lastNum))
                {
                    // Only the last dash-separated part is parsed, so a prefix that contains
                    // dashes still works. A last part that is not a number leaves nextSeq at 1.
                    var parts = lastNum.Split('-');
                    if (parts.Length >= 3 && int.TryParse(parts.Last(), out int num))
                    {
                        nextSeq = num + 1;
                    }
                }
            }

            // "PFX-일지-001" 형태로 반환
            return $"{prefix}-{category}-{nextSeq:D3}";
        }




        /// <summary>
        /// 지정된 프로젝트의 CLTrade 테이블 내 최대 순서(DocumentSeq) 번호를 조회합니다.
        /// </summary>
        public int GetMaxDocumentSeq(int projectId)
        {
            // 업무(CLTrade)에서 가장 큰 차수(DocumentSeq)를 찾아 반환합니다.
            string sql = "SELECT IFNULL(MAX(DocumentSeq), 0) FROM CLTrade WHERE ProjectId = @projectId";
            // IFNULL turns the MAX over no rows into 0, so a project without trades returns 0, and
            // any exception also returns 0. The query has no IsDeleted filter, so deleted trades
            // count too.
            try
            {
                using (var conn = new SqliteConnection(_connectionString))
                {
                    conn.Open();
                    using (var cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.Parameters.AddWithValue("@projectId", projectId);
                        return Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception) { return 0; }
        }

        /// <summary>
        /// 해당 프로젝트에 특정 날짜의 일지가 존재하는지 단순히 확인합니다. (IsDeleted = 0)
        /// </summary>
        public bool IsLogExistsByDate(int projectId, string date)
        {
            // The date is matched as exact text against IssuedDate, so it uses the same format as
            // the stored logs. A log for any dong or DocumentSeq on that date counts.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                // COUNT(1)을 사용하여 행 존재 여부만 빠르게 확인 (메모리 효율적)
                string sql = "SELECT COUNT(1) FROM SupervisionLog WHERE ProjectId = @pId AND IssuedDate = @date AND IsDeleted = 0";
                using (var cmd = new SqliteCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("@pId", projectId);
                    cmd.Parameters.AddWithValue("@date", date);
                    // COUNT(1) always returns one row, so ExecuteScalar is never null here.
                    return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
                }
            }
        }

        /// <summary>
        /// 프로젝트의 모든 일지를 날짜순으로 다시 번호 매깁니다.
        /// </summary>
        public bool ReorganizeSupervisionLogNumbers(int projectId)
        {
            // Renumbers every non-deleted log of the project in IssuedDate order, breaking ties by
            // DocumentSeq. Each number is the prefix, the fixed category text and the log's
            // three-digit position, so four logs get 001 to 004 whatever their old numbers were.
            // Deleted logs keep their numbers. All updates share one transaction, so a failure
            // leaves the old numbers in place.
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. 분양사 코드(Prefix) 가져오기
                        string prefix = "ARCH";
                        using (var cmdP = new SqliteCommand("SELECT DocumentNumberPrefix FROM Setup LIMIT 1", conn, trans))
                        {
                            // As in GenerateLogDocumentNumber, the first Setup row supplies the
                            // prefix and "NON" is used when Setup is empty. The numbers written
                            // here therefore fit the pattern that method searches for.
                            prefix = cmdP.ExecuteScalar()?.ToString() ?? "NON";
                        }

                        // 2. 날짜순(IssuedDate ASC)으로 정렬하여 대상 일지 목록 추출
                        string selSql = @"SELECT LogId FROM SupervisionLog 
                                      WHERE ProjectId = @pId AND IsDeleted = 0 
                                      ORDER BY IssuedDate ASC, DocumentSeq ASC";

                        // All ids are read before any update, so the reader is closed before the
                        // UPDATE commands run on the same connection.
                        List<int> logIds = new List<int>();
                        using (var cmdSel = new SqliteCommand(selSql, conn, trans))
                        {
                            cmdSel.Parameters.AddWithValue("@pId", projectId);
                            using (var r = cmdSel.ExecuteReader())
                            {
                                while (r.Read()) logIds.Add(r.GetInt32(0));
                            }
                        }

                        // 3. 순서대로 번호 재부여 및 업데이트
                        string updSql = "UPDATE SupervisionLog SET DocumentNumber = @newNum WHERE LogId = @logId";
                        // Position i becomes number i + 1, padded to at least three digits: the
                        // 12th log gets 012, and a 1000th log would get 1000.
                        for (int i = 0; i < logIds.Count; i++)
                        {
                            // 형식: [분양사]-일지-3자리순번 (예: ARCH-일지-005)
                            string newNum = $"{prefix}-일지-{(i + 1):D3}";

                            using (var cmdUpd = new SqliteCommand(updSql, conn, trans))
                            {
                                cmdUpd.Parameters.AddWithValue("@newNum", newNum);
                                cmdUpd.Parameters.AddWithValue("@logId", logIds[i]);
                                cmdUpd.ExecuteNonQuery();
                            }
                        }

                        trans.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }



        /// <summary>
        /// Soft-deletes a log together with its user trade rows and its trade mappings, all in one
        /// transaction, so the log is never left deleted while its mappings stay live. The CLTrade
        /// rows stay live, so they reappear in GetUnmappedTradeGroups. Returns true even when no
        /// row had this id, since zero affected rows is not an error.
        /// </summary>
        public bool DeleteSupervisionLog(int logId)
        {
            using (var conn = new SqliteConnection(_connectionString))
            {
                conn.Open();
                using (var trans = conn.BeginTransaction())
                {
                    try
                    {
                        // 1. 하위 UserCLTrade 삭제 (사용자 상세 점검 내역)
                        using (var cmdUser = new SqliteCommand("UPDATE UserCLTrade SET IsDeleted = 1 WHERE LogId = @Id", conn, trans))
                        {
                            cmdUser.Parameters.AddWithValue("@Id", logId);
                            cmdUser.ExecuteNonQuery();
                        }

                        // 2. 하위 SupervisionLogCLTrade 삭제 (연결된 공종 매핑 정보)
                        using (var cmdLink = new SqliteCommand("UPDATE SupervisionLogCLTrade SET IsDeleted = 1 WHERE SupervisionLogId = @Id", conn, trans))
                        {
                            cmdLink.Parameters.AddWithValue("@Id", logId);
                            cmdLink.ExecuteNonQuery();
                        }

                        // 3. 메인 SupervisionLog 삭제
                        using (var cmdLog = new SqliteCommand("UPDATE SupervisionLog SET IsDeleted = 1 WHERE LogId = @Id", conn, trans))
                        {
                            cmdLog.Parameters.AddWithValue("@Id", logId);
                            cmdLog.ExecuteNonQuery();
                        }

                        trans.Commit();
                        return true;
                    }
                    catch
                    {
                        trans.Rollback();
                        return false;
                    }
                }
            }
        }
    }
}
