using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Chicklist.Tests
{
    // 테스트 실행마다 새 데이터베이스: DatabaseHelper.Instance 가 처음 쓰이기 전에
    // LocalApplicationData(리눅스: XDG_DATA_HOME)를 임시 폴더로 돌린다.
    internal static class TestDatabase
    {
        [ModuleInitializer]
        internal static void UseFreshDataFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "chicklist-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
        }
    }
}
