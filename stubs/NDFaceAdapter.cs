// Stand-in for NDFaceAdapter, the face service's SDK: it is not rebuilt; with no key of its own it answers that the service is not started.
using System;
using UnityEngine;

namespace NDFaceAdapter
{
    public static class NDFaceAdapter
    {
        public static void Init(string appName, string appKey, string appVersion, Action<bool> callback)
        {
            Debug.Log("NDFace init " + appName + " " + appVersion + ": the face service is not available here");
            callback?.Invoke(false);
        }
    }

    public static class NDFaceHelper
    {
        public static event Action<string, Action> OnTipsEvent;

        public static void SetLoginData()
        {
            Debug.Log("NDFace login data set");
        }
    }

    public class CharactorCreator
    {
    }
}
