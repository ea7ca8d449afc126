/*
 * Loads a JSON config into type T with Unity's JsonUtility. It looks first in a Configs folder
 * next to the asset-bundle root, then in StreamingAssets. GetParentPath strips the last "/"
 * segment to find that folder.
 */
using System.IO;
using NDAssertFileUtil;
using UnityEngine;

namespace GameProcess
{
    public static class ConfigUtil
    {
        public static T LoadConfig<T>(string path)
        {
            string filePath = Path.Combine(Application.streamingAssetsPath, path);
            // For a GamePath.ABRoot of "x/ab", this resolves to "x/Configs/<path>".
            string abConfigPath = Path.Combine(GetParentPath(GamePath.ABRoot), "Configs", path);

            // StreamingAssets is read only when the bundle-side file is absent. If that file
            // exists but reads as null, default(T) is returned without trying StreamingAssets.
            if (AssertFileUtil.FileIsExit(abConfigPath))
            {
                string content = AssertFileUtil.ReadAllText(abConfigPath);
                if (content != null)
                {
                    return JsonUtility.FromJson<T>(content);
                }
            }
            else if (AssertFileUtil.FileIsExit(filePath))
            {
                string content = AssertFileUtil.ReadAllText(filePath);
                if (content != null)
                {
                    return JsonUtility.FromJson<T>(content);
                }
            }
            return default(T);
        }
        /// <summary>
        /// 获取该路径的上一级 
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string GetParentPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // Only "/" counts as a separator: "a/b/c" gives "a/b", while "/abc" (index 0) and
            // "abc" come back unchanged.
            int index = path.LastIndexOf("/");
            if (index > 0)
            {
                return path.Substring(0, index);
            }

            return path;
        }
    }
}
