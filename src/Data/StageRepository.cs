using System.Collections.Generic;
using System.Data;
using Microsoft.Data.Sqlite;
using Chicklist.Models;

namespace Chicklist.Data
{
    public class StageRepository
    {
        public string ConnectionString { get; }

        public StageRepository(string connectionString = null)
        {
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

        #region Get

        public List<StageModel> GetStages()
        {
            var list = new List<StageModel>();

            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();

            using var cmd = new SqliteCommand(@"
SELECT Id, StageName
FROM StageName
WHERE IsDeleted = 0
ORDER BY Id;", conn);

            using var r = cmd.ExecuteReader();
            while (r.Read())
            {
                list.Add(new StageModel
                {
                    Id = r.GetInt32(0),
                    StageName = r.GetString(1)
                });
            }

            return list;
        }


        public StageModel GetStageById(int stageId)
        {
            using var conn = new SqliteConnection(ConnectionString);
            conn.Open();

            using var cmd = new SqliteCommand(@"
SELECT Id, StageName
FROM StageName
WHERE Id = @Id AND IsDeleted = 0;", conn);

            cmd.Parameters.AddWithValue("@Id", stageId);

            using var r = cmd.ExecuteReader();
            if (r.Read())
            {
                return new StageModel
                {
                    Id = r.GetInt32(0),
                    StageName = r.GetString(1)
                };
            }

            return null;
        }

        #endregion
    }
}
