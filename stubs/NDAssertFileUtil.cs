// Stand-in for NDAssertFileUtil, the app's file helper, on the file system.
using System.IO;

namespace NDAssertFileUtil
{
    public static class AssertFileUtil
    {
        public static bool FileIsExit(string path)
        {
            return File.Exists(path);
        }

        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
