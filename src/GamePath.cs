/*
 * Builds a path string, Unity's StreamingAssets path with "/AB" appended, recomputed on every
 * read.
 */
using UnityEngine;

namespace GameProcess
{
    public static class GamePath
    {
        /// <summary>
        /// 资源包根目录，放在StreamingAssets下
        /// </summary>
        public static string ABRoot
        {
            get
            {
                return Application.streamingAssetsPath + "/AB";
            }
        }
    }
}
