/*
 * Lazily created singleton that gives buttons a click sound. Each clip is loaded from Resources
 * once and then cached by its path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.AccessControl;
using NdGui;
using UnityEngine;
using UnityEngine.Networking;
using NDAssertFileUtil;

namespace GameProcess
{
    public class UIAudioUtil
    {
        private static UIAudioUtil _ins;

        public static UIAudioUtil Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new UIAudioUtil();
                }

                return _ins;
            }
        }

        private Dictionary<string, AudioClip> audioCache = new Dictionary<string, AudioClip>();
        
        public void BindButtonClickSound(GButton button, string path)
        {
            AudioClip clip = null;
            // A path whose load returned null is cached as null too, so it is not retried.
            if (audioCache.ContainsKey(path))
            {
                clip = audioCache[path];
            }
            else
            {
                // Resolves to the one-argument overload, which loads synchronously from Resources.
                clip = LoadAudio(path);
                audioCache.Add(path, clip);
            }
            // The clip is loaded and cached even when button is null.
            if (button != null)
            {
                // Each button gets its own NAudioClip wrapper around the shared cached clip.
                button.sound = new NAudioClip(clip);
            }
        }

        /// <summary>
        /// Coroutine variant that reads a local WAV through UnityWebRequest and passes the clip to
        /// callback once the request finishes. A missing file is only logged, and callback is not
        /// called.
        /// </summary>
        private IEnumerator LoadAudio(string path, Action<AudioClip> callback)
        {
            if (AssertFileUtil.FileIsExit(path))
            {
                UnityWebRequest request = new UnityWebRequest();
                DownloadHandlerAudioClip downloadHandler = new DownloadHandlerAudioClip(path, AudioType.WAV);
                request.downloadHandler = downloadHandler;
                yield return request.SendWebRequest();

                if (request.isDone)
                {
                    callback?.Invoke(downloadHandler.audioClip);
                }
            }
            else
            {
                Debug.LogError("File " + path + " not exit");
            }
        }

        private AudioClip LoadAudio(string path)
        {
            var clip = Resources.Load<AudioClip>(path);
            return clip;
        }
    }
}
