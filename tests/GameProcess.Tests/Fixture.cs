using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameProcess.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection
    {
    }

    public static class Fixture
    {
        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
