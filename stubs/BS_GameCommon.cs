// Stand-in for BS_GameCommon, the app's common helpers: the coroutine runner, the UI data path, the log and the URP base camera.
using System;
using UnityEngine;

namespace BS_GameCommon
{
    public class CoroutineMgrUtil : MonoBehaviour
    {
        private static CoroutineMgrUtil _ins;

        public static CoroutineMgrUtil Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new GameObject("CoroutineMgrUtil").AddComponent<CoroutineMgrUtil>();
                }

                return _ins;
            }
        }
    }

    public static class NdGuiPath
    {
        public static void SetDataPath(string path)
        {
            NdGui.UIPackage.DataPath = path;
        }
    }

    public static class LogUtil
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }
    }
}

namespace BS_GameCommon.NdGuiURP
{
    public static class URPUtil
    {
        public static Camera BaseCamera { get; private set; }

        public static void SetBaseCamera(Camera camera)
        {
            BaseCamera = camera;
        }
    }
}
