/*
 * Loads a scene that is packed in an asset bundle, showing a loading window and broadcasting
 * scene-change messages around the load. LoadScene is the entry point: it sets the base camera,
 * switches synchronously to a fixed loading scene and opens the loading window, and one frame
 * later it calls EnterStage with the relative path. EnterStage frees unused assets, checks that
 * the bundle file exists under the bundle root, starts the bundle-load coroutine and broadcasts
 * the begin message. The coroutine reports success through a callback that leads to
 * OnPostSceneLoad, which broadcasts success and closes the window, while subclasses override the
 * virtual hooks such as OnLoadSceneError, which does nothing here.
 */
using BS_GameCommon;
using System.Collections;
using UnityEngine;
using System.IO;
using GameProcess.View;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using BS_GameCommon.NdGuiURP;
using System;
using BS.PubStruct.Model.Scence;
using SRFramework;
using SRFramework.MsgCenter;

namespace GameProcess
{
    public class ABSceneLoader
    {
        /// <summary>
        /// Cached loading window, null when none is open, so that OpenDefaultLoadingWindow and
        /// CloseDefaultLoadingWindow never open or close it twice.
        /// </summary>
        protected DlgCommonSceneLoadingWindow _loadingWindow;

        /// <summary>
        /// 进入公共场景区
        /// </summary>
        /// <param name="sceneResourcePath">自定义的场景相对路径，自行去拼接ab基础路径</param>
        protected virtual void EnterStage(string sceneResourcePath)
        {
            string loadSceneErrorMsg = string.Empty;
            
            // Unused assets are released and a collection is forced before the next bundle is
            // read, so memory held by the previous scene can be reclaimed first.
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
            string abStagePath = Path.Combine(GamePath.ABRoot, sceneResourcePath);
            // When the bundle file is missing, the load and the begin broadcast are both skipped
            // and the method goes straight to OnLoadSceneError.
            if (File.Exists(abStagePath))
            {
                // The coroutine runs over later frames, so the begin message below is broadcast
                // before the bundle has finished loading.
                CoroutineMgrUtil.Instance.StartCoroutine(LoadSceneAsyncImpl(abStagePath, OnPostSceneLoadBegin));
                ChangeSceneData data = new ChangeSceneData();
                data.ChangeSceneType = CHANGESCENETYPE.PUBLIC_AREA;
                MsgHelper.Broadcast<ChangeSceneData>("LearningSpace_SceneManager.BeginChangeScene", data);
            }
            else
            {
                loadSceneErrorMsg = "场景资源缺失";
            }

            if (!string.IsNullOrEmpty(loadSceneErrorMsg))
            {
                OnLoadSceneError(loadSceneErrorMsg);
            }
        }
        /// <summary>
        /// This is the callback passed to LoadSceneAsyncImpl; it starts OnPostSceneLoad as a
        /// coroutine, so an override of that method can wait across frames.
        /// </summary>
        protected virtual void OnPostSceneLoadBegin(bool isSuccess)
        {
            CoroutineMgrUtil.Instance.StartCoroutine(OnPostSceneLoad(isSuccess));
        }
        protected virtual IEnumerator OnPostSceneLoad(bool isSuccess)
        {
            if (!isSuccess)
            {
                Debug.LogError("load public stage scene error !");
                string tip = "场景加载失败！";
                OnLoadSceneError(tip);
                yield break;
            }

            ChangeSceneData data = new ChangeSceneData();
            data.ChangeSceneType = CHANGESCENETYPE.PUBLIC_AREA;
            MsgHelper.Broadcast<ChangeSceneData>("LearningSpace_SceneManager.SceneLoadSucceed", data);

            OnLoadSceneFinished();
        }


        protected static IEnumerator LoadSceneAsyncImpl(string path, Action<bool> callback)
        {
            AssetBundle ab = null;
            // On Android, files under the streaming assets path sit inside the application package
            // and cannot be read as plain files, so they are fetched through a web request; every
            // other path loads straight from disk.
            if (Application.platform == RuntimePlatform.Android && path.StartsWith(Application.streamingAssetsPath))
            {
                var uri = new System.Uri(path);
                using (UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(uri))
                {
                    yield return www.SendWebRequest();
                    ab = DownloadHandlerAssetBundle.GetContent(www);
                }
            }
            else
            {
                AssetBundleCreateRequest rq = AssetBundle.LoadFromFileAsync(path);
                if (rq != null)
                {
                    while (!rq.isDone)
                    {
                        yield return null;
                    }
                    ab = rq.assetBundle;
                }
            }
            if (ab != null)
            {
                bool loadSuccess = false;
                // Only a bundle built from scenes is loaded as a scene; a bundle of plain assets
                // is still unloaded and reports false.
                if (ab.isStreamedSceneAssetBundle)
                {
                    Debug.Log("load scene " + path + " ab success");
                    string[] scenePaths = ab.GetAllScenePaths();
                    // Only the first scene in the bundle is loaded, in Single mode, which replaces
                    // the loading scene and every other open scene.
                    string scenePath = scenePaths[0];
                    yield return SceneManager.LoadSceneAsync(scenePath, LoadSceneMode.Single);
                    Debug.Log("load scene " + scenePath + " success");
                    loadSuccess = true;
                }

                // Unload(false) drops the bundle but keeps the objects already loaded from it, so
                // the scene that is now open stays intact.
                ab.Unload(false);
                if (callback != null)
                    callback.Invoke(loadSuccess);
            }
            else
            {
                Debug.Log("load scene " + path + " ab fail");
                if (callback != null)
                    callback.Invoke(false);
            }
            yield return null;
        }

        /// <summary>
        /// The scene has changed, so the new scene's main camera, if it has one, is passed to
        /// URPUtil.SetBaseCamera after the window closes.
        /// </summary>
        protected virtual void OnLoadSceneFinished()
        {
            CloseDefaultLoadingWindow();
            if(GetMainCamera()!=null)
            {
                URPUtil.SetBaseCamera(GetMainCamera());
            }
        }

        protected virtual void OnLoadSceneError(string errorTip)
        {
        }

        protected virtual void OnLoadSceneBegin()
        {
            OpenDefaultLoadingWindow();
        }
        protected void OpenDefaultLoadingWindow()
        {
            if (_loadingWindow == null)
            {
                _loadingWindow = WindowManager.Instance.ShowWindow("DlgSubSceneLoadingWindow") as DlgCommonSceneLoadingWindow;
            }
            // The progress is reset on every call, even when the window was already open.
            this._loadingWindow?.SetProgress(0f, 99f, true);
        }
        protected void CloseDefaultLoadingWindow()
        {
            if (_loadingWindow != null)
            {
                WindowManager.Instance.CloseWindow("DlgSubSceneLoadingWindow");
                _loadingWindow = null;
            }
        }
        /// <summary>
        /// 延迟1帧加载
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        protected virtual IEnumerator DelayToLoadScene(string path)
        {
            // Waiting one frame lets the synchronous switch to the loading scene complete, so
            // Camera.main refers to that scene's camera before EnterStage runs.
            yield return null;
            if (GetMainCamera() != null)
            {
                URPUtil.SetBaseCamera(GetMainCamera());
            }
            EnterStage(path);
        }

        public virtual Camera GetMainCamera()
        {
            return Camera.main;
        }
        /// <summary>
        /// 加载场景
        /// </summary>
        /// <param name="path">自定义的场景相对路径，自行去拼接ab基础路径</param>
        public virtual void LoadScene(string path)
        {
            if (GetMainCamera() != null)
            {
                URPUtil.SetBaseCamera(GetMainCamera());
            }

            // SceneManager.LoadScene finishes on the next frame, which is why the real load is
            // started through DelayToLoadScene rather than directly.
            SceneManager.LoadScene(@"YearEndSummaryApp/Scenes/PublicStageLoading");
            OnLoadSceneBegin();
            CoroutineMgrUtil.Instance.StartCoroutine(DelayToLoadScene(path));
        }
    }
}
