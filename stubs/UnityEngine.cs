// Stand-in for the Unity engine (UnityEngine and its Rendering, SceneManagement and Networking parts): a frame loop, objects and the called APIs, rendering nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    /// <summary>
    /// The frame loop that the host drives: each Step is one frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _routines = new List<Coroutine>();
        private static readonly List<Action> _nextFrame = new List<Action>();

        /// <summary>
        /// Unlike Unity, Start runs here on the first Step after AddComponent even for a disabled
        /// behaviour or an inactive object, where Unity waits until the behaviour is enabled and
        /// active.
        /// </summary>
        public static void Step(float deltaTime = 0.02f)
        {
            Time.deltaTime = deltaTime;
            Action[] due = _nextFrame.ToArray();
            _nextFrame.Clear();
            foreach (Action action in due)
            {
                action();
            }
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                if (!behaviour._started)
                {
                    behaviour._started = true;
                    Call(behaviour, "Start");
                }
                if (behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Call(behaviour, "Update");
                }
            }
            foreach (Coroutine routine in _routines.ToArray())
            {
                // A coroutine stops here only when its owner is destroyed (the Object == null
                // check); Unity also stops it when the owner's GameObject is deactivated.
                if (routine._owner == null)
                {
                    _routines.Remove(routine);
                }
                else if (!(routine._wait is AsyncOperation op) || op.isDone)
                {
                    Advance(routine);
                }
            }
        }

        internal static void NextFrame(Action action)
        {
            _nextFrame.Add(action);
        }

        internal static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                info?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { _owner = owner };
            coroutine._stack.Push(routine);
            _routines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        private static void Advance(Coroutine routine)
        {
            routine._wait = null;
            try
            {
                while (routine._stack.Count > 0)
                {
                    IEnumerator top = routine._stack.Peek();
                    if (!top.MoveNext())
                    {
                        routine._stack.Pop();
                    }
                    else if (top.Current is IEnumerator nested)
                    {
                        routine._stack.Push(nested);
                    }
                    else
                    {
                        routine._wait = top.Current;
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            _routines.Remove(routine);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Application
    {
        /// <summary>
        /// The machine's own platform; tests may play another.
        /// </summary>
        public static RuntimePlatform platform { get; internal set; } = OperatingSystem.IsWindows()
            ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        /// <summary>
        /// Only stored: the host's Step calls set the pace, so unlike Unity this caps no frame
        /// rate.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// There is no browser here: the URL is written to the console and kept.
        /// </summary>
        public static string lastOpenedURL { get; private set; }

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Console.WriteLine("[OpenURL] " + url);
        }
    }

    public class Logger
    {
        public void Log(string tag, object message)
        {
            Console.WriteLine(tag + ": " + message);
        }
    }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("[Warning] " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("[Error] " + message);
        }
    }

    public class Object
    {
        internal bool _destroyed;

        public string name { get; set; }

        /// <summary>
        /// Unlike Unity, which destroys at the end of the frame, this destroys at once and calls
        /// OnDestroy before returning, so the object compares equal to null right after the call.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            obj._destroyed = true;
            if (obj is GameObject gameObject)
            {
                GameObject.All.Remove(gameObject);
                foreach (GameObject child in GameObject.All.Where(o => ReferenceEquals(o.parent, gameObject)).ToArray())
                {
                    Destroy(child);
                }
                foreach (Component component in gameObject._components.ToArray())
                {
                    Destroy(component);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject._components.Remove(component);
                if (component is MonoBehaviour behaviour)
                {
                    EngineLoop.Behaviours.Remove(behaviour);
                    EngineLoop.Call(behaviour, "OnDestroy");
                }
            }
        }

        /// <summary>
        /// As in Unity, a destroyed object compares equal to null.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = (object)a == null || a._destroyed;
            bool bIsNull = (object)b == null || b._destroyed;
            return aIsNull || bIsNull ? aIsNull && bIsNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
        }

        public GameObject parent { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (parent == null || parent.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only the flag changes: Unity would also call OnEnable or OnDisable on the object's
            // behaviours, and this stub calls neither.
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            // Unity calls Awake and OnEnable on a new behaviour inside AddComponent; this stub
            // calls neither, so Start on the next Step is its first call.
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                EngineLoop.Behaviours.Add(behaviour);
            }
            return component;
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            foreach (GameObject o in All.Where(o => o.IsUnder(this) && (includeInactive || o.activeInHierarchy)))
            {
                result.AddRange(o._components.OfType<T>());
            }
        }

        private bool IsUnder(GameObject root)
        {
            for (GameObject o = this; o != null; o = o.parent)
            {
                if (ReferenceEquals(o, root))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds an active object by name or by a path "a/b" that ends at it.
        /// </summary>
        public static GameObject Find(string path)
        {
            string[] names = path.Split('/');
            return All.FirstOrDefault(o => o.activeInHierarchy && o.EndsWith(names));
        }

        private bool EndsWith(string[] names)
        {
            GameObject o = this;
            for (int i = names.Length - 1; i >= 0; i--, o = o.parent)
            {
                if (o == null || o.name != names[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = gameObject._components.FirstOrDefault(type.IsInstanceOfType);
            return component != null;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class Coroutine
    {
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal MonoBehaviour _owner;
        internal object _wait;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return EngineLoop.Start(this, routine);
        }
    }

    public class Light : Behaviour
    {
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first enabled camera tagged MainCamera on an active object.
        /// </summary>
        public static Camera main => GameObject.All.Where(o => o.activeInHierarchy && o.tag == "MainCamera")
            .SelectMany(o => o._components.OfType<Camera>()).FirstOrDefault(c => c.enabled);
    }

    /// <summary>
    /// Kept in a file beside the program, so a value saved in one run is read in the next.
    /// </summary>
    public static class PlayerPrefs
    {
        private static readonly string _file = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");
        private static Dictionary<string, int> _values;

        private static Dictionary<string, int> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, int>();
                    if (File.Exists(_file))
                    {
                        foreach (string line in File.ReadAllLines(_file))
                        {
                            int split = line.LastIndexOf('=');
                            _values[line.Substring(0, split)] = int.Parse(line.Substring(split + 1));
                        }
                    }
                }
                return _values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // The whole file is rewritten on every SetInt, whereas Unity writes to disk only on
            // PlayerPrefs.Save or on quit.
            File.WriteAllLines(_file, Values.Select(p => p.Key + "=" + p.Value));
        }
    }

    /// <summary>
    /// Three quality levels, each with its own render pipeline asset.
    /// </summary>
    public static class QualitySettings
    {
        private static readonly RenderPipelineAsset[] _pipelines =
        {
            new RenderPipelineAsset { name = "Low" }, new RenderPipelineAsset { name = "Medium" }, new RenderPipelineAsset { name = "High" },
        };
        private static int _level;

        public static RenderPipelineAsset renderPipeline => _pipelines[_level];

        public static void SetQualityLevel(int index)
        {
            _level = Math.Clamp(index, 0, _pipelines.Length - 1);
        }
    }

    public class AsyncOperation
    {
        public virtual bool isDone { get; internal set; }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>
    /// Unity's bundle format can't be read here: a bundle file is text, one scene path a line.
    /// </summary>
    public class AssetBundle : Object
    {
        private static readonly HashSet<string> _loaded = new HashSet<string>();
        private string[] _scenePaths;

        public bool isStreamedSceneAssetBundle => _scenePaths.Length > 0;

        public string[] GetAllScenePaths()
        {
            return _scenePaths;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            _loaded.Remove(name);
        }

        /// <summary>
        /// Done on the next frame; a missing file, or one already loaded, gives no bundle.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            EngineLoop.NextFrame(() =>
            {
                if (File.Exists(path) && _loaded.Add(path))
                {
                    request.assetBundle = FromText(path, File.ReadAllText(path));
                }
                else
                {
                    Debug.LogError("Unable to open archive file: " + path);
                }
                request.isDone = true;
            });
            return request;
        }

        internal static AssetBundle FromText(string name, string text)
        {
            string[] lines = text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
            return new AssetBundle { name = name, _scenePaths = lines };
        }
    }

    public enum AudioType
    {
        WAV = 20,
    }

    public class AudioClip : Object
    {
        public byte[] data { get; internal set; }
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Finished at once and unloads nothing, whereas Unity's call runs asynchronously and
            // frees unreferenced assets.
            return new AsyncOperation { isDone = true };
        }

        /// <summary>
        /// Reads path + ".wav" from a Resources folder beside the program; AudioClip is the only kind.
        /// </summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".wav");
            if (typeof(T) != typeof(AudioClip) || !File.Exists(file))
            {
                return null;
            }
            return new AudioClip { name = Path.GetFileName(path), data = File.ReadAllBytes(file) } as T;
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// With IncludeFields, System.Text.Json fills public properties as well as fields, whereas
        /// Unity's JsonUtility ignores properties.
        /// </summary>
        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, _options);
        }
    }
}

namespace UnityEngine.Rendering
{
    public class RenderPipelineAsset : Object
    {
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
    }

    public struct Scene
    {
        public string name;
    }

    /// <summary>
    /// Scenes are not written, so loading one only makes it the active scene.
    /// </summary>
    public static class SceneManager
    {
        private static Scene _active;

        public static Scene GetActiveScene()
        {
            return _active;
        }

        public static void LoadScene(string sceneName)
        {
            // The scene becomes active at once, whereas Unity's LoadScene completes on the next
            // frame.
            _active = new Scene { name = sceneName };
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation operation = new AsyncOperation();
            EngineLoop.NextFrame(() =>
            {
                LoadScene(sceneName);
                operation.isDone = true;
            });
            return operation;
        }
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private readonly string _uri;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            _uri = uri;
        }

        /// <summary>
        /// The AudioType is ignored and the bytes are kept undecoded, where Unity decodes them into
        /// an audio clip.
        /// </summary>
        public AudioClip audioClip => data == null ? null : new AudioClip { name = Path.GetFileName(_uri), data = data };
    }

    public class DownloadHandlerAssetBundle : DownloadHandler
    {
        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandler handler = www.downloadHandler as DownloadHandlerAssetBundle;
            return handler?.data == null ? null : AssetBundle.FromText(www.url, handler.text);
        }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(Uri uri)
        {
            return new UnityWebRequest { url = uri.ToString(), downloadHandler = new DownloadHandlerAssetBundle() };
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequest _request;

        public override bool isDone => _request.isDone;
    }

    /// <summary>
    /// Hands http(s) on to HttpClient and reads file:// URIs.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient _http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
        private Task _task;

        public string url { get; set; }
        public int timeout { get; set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone => _task != null && _task.IsCompleted;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() };
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            _task = Task.Run(async () =>
            {
                try
                {
                    Uri uri = new Uri(url);
                    byte[] bytes;
                    if (uri.IsFile)
                    {
                        bytes = File.ReadAllBytes(uri.LocalPath);
                    }
                    else
                    {
                        using (CancellationTokenSource cts = new CancellationTokenSource())
                        {
                            if (timeout > 0)
                            {
                                cts.CancelAfter(TimeSpan.FromSeconds(timeout));
                            }
                            bytes = await _http.GetByteArrayAsync(uri, cts.Token);
                        }
                    }
                    if (downloadHandler != null)
                    {
                        downloadHandler.data = bytes;
                    }
                }
                catch (Exception e)
                {
                    // A non-success HTTP status makes GetByteArrayAsync throw, so error gets the
                    // exception's message and downloadHandler stays empty; Unity fills the handler
                    // with the response body and reports the status in error.
                    error = e is OperationCanceledException ? "Request timeout" : e.Message;
                }
            });
            return new UnityWebRequestAsyncOperation { _request = this };
        }

        /// <summary>
        /// Empty: a request still running goes on, unlike Unity, where Dispose releases the
        /// request's resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
