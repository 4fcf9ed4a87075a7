using System.Runtime.CompilerServices;
using Chicklist.Data;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chicklist.Tests
{
    // 테스트 실행마다 새 데이터베이스: DatabaseHelper.Instance 가 처음 쓰이기 전에
    // LocalApplicationData(리눅스: XDG_DATA_HOME)를 임시 폴더로 돌린다.
    internal static class TestDatabase
    {
        /// <summary>
        /// ModuleInitializer runs when the test assembly loads, before any test touches
        /// DatabaseHelper.Instance. Parallel runs are off because all tests share this one
        /// database, and a test empties Setup.
        /// </summary>
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "chicklist-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }

        // 프로그램의 데이터베이스에 SQL 한 문장을 직접 실행한다.
        internal static object Sql(string sql)
        {
            using var conn = new SqliteConnection(DatabaseHelper.Instance.ConnectionString);
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            // ExecuteScalar gives the first column of the first row. SQLite integers come back as
            // long, hence 1L in the COUNT check.
            return cmd.ExecuteScalar();
        }
    }
}
