// Stand-in for NdGui, the app's UI framework: it keeps the API and the object tree of the windows, rendering nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace NdGui
{
    public delegate void EventCallback0();

    public enum WindowType
    {
        EN_WINDOW_TYPE_FULLSCREEN = 1,
    }

    public static class FillType
    {
        public const int Full = (int)WindowType.EN_WINDOW_TYPE_FULLSCREEN;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class WindowAttribute : Attribute
    {
        public WindowAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class EventListener
    {
        private readonly List<EventCallback0> _callbacks = new List<EventCallback0>();

        public void Add(EventCallback0 callback)
        {
            _callbacks.Add(callback);
        }

        public void Set(EventCallback0 callback)
        {
            _callbacks.Clear();
            _callbacks.Add(callback);
        }

        /// <summary>
        /// Makes the event happen, as a click does.
        /// </summary>
        public void Call()
        {
            foreach (EventCallback0 callback in _callbacks.ToArray())
            {
                callback();
            }
        }
    }

    public class NAudioClip
    {
        public NAudioClip(AudioClip clip)
        {
            nativeClip = clip;
        }

        public AudioClip nativeClip { get; }
    }

    public class Controller
    {
        private int _selectedIndex;

        internal Controller(string name, int pageCount)
        {
            this.name = name;
            this.pageCount = pageCount;
        }

        internal string name { get; }
        internal int pageCount { get; }

        public int selectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (value < 0 || value >= pageCount)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Invalid selected index of controller " + name);
                }
                _selectedIndex = value;
            }
        }
    }

    public class GObject
    {
        public string name { get; internal set; }
        public bool visible { get; set; } = true;
        public bool touchable { get; set; } = true;
        public GButton asButton => this as GButton;
        public GProgressBar asProgress => this as GProgressBar;
        public GTextField asTextField => this as GTextField;
        public GGraph asGraph => this as GGraph;
    }

    public class GGraph : GObject
    {
    }

    public class GTextField : GObject
    {
        public string text { get; set; }
    }

    public class GComponent : GObject
    {
        internal readonly List<GObject> _children = new List<GObject>();
        internal readonly List<Controller> _controllers = new List<Controller>();

        public GObject GetChild(string childName)
        {
            return _children.FirstOrDefault(c => c.name == childName);
        }

        public Controller GetController(string controllerName)
        {
            return _controllers.FirstOrDefault(c => c.name == controllerName);
        }
    }

    public class GButton : GComponent
    {
        public string text { get; set; }
        public EventListener onClick { get; } = new EventListener();
        public NAudioClip sound { get; set; }
    }

    public class GProgressBar : GComponent
    {
        public double value { get; set; }
        public double max { get; set; } = 100;
    }

    /// <summary>
    /// The stage: a shown window's content is its child, the last one in front.
    /// </summary>
    public class GRoot : GComponent
    {
        public static GRoot inst { get; } = new GRoot();

        internal void AddChild(GObject child)
        {
            _children.Remove(child);
            _children.Add(child);
        }

        internal void RemoveChild(GObject child)
        {
            _children.Remove(child);
        }
    }

    /// <summary>
    /// A package layout is the text file "path.txt" under the UI data path: a line "package Name", then
    /// "component Name" lines, each followed by its children ("button", "progress", "text", "graph" and a name)
    /// and controllers ("controller name pageCount").
    /// </summary>
    public static class UIPackage
    {
        internal static string DataPath;
        private static readonly Dictionary<string, Dictionary<string, List<string[]>>> _packages =
            new Dictionary<string, Dictionary<string, List<string[]>>>();

        public static void AddPackage(string path)
        {
            string file = Path.Combine(DataPath ?? string.Empty, path + ".txt");
            if (!File.Exists(file))
            {
                throw new Exception("package not found: " + file);
            }
            Dictionary<string, List<string[]>> components = new Dictionary<string, List<string[]>>();
            string packageName = null;
            List<string[]> current = null;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                {
                    continue;
                }
                if (words[0] == "package")
                {
                    packageName = words[1];
                }
                else if (words[0] == "component")
                {
                    current = components[words[1]] = new List<string[]>();
                }
                else
                {
                    current.Add(words);
                }
            }
            _packages[packageName] = components;
        }

        internal static GComponent CreateObject(string packageName, string componentName)
        {
            if (!_packages.TryGetValue(packageName, out var components) || !components.TryGetValue(componentName, out var items))
            {
                throw new Exception("component not found: " + packageName + "/" + componentName);
            }
            GComponent component = new GComponent { name = componentName };
            foreach (string[] item in items)
            {
                if (item[0] == "controller")
                {
                    component._controllers.Add(new Controller(item[1], int.Parse(item[2])));
                    continue;
                }
                GObject child = item[0] switch
                {
                    "button" => new GButton(),
                    "progress" => new GProgressBar(),
                    "text" => new GTextField(),
                    "graph" => new GGraph(),
                    _ => new GComponent(),
                };
                child.name = item[1];
                component._children.Add(child);
            }
            return component;
        }
    }

    public abstract class WindowBase
    {
        public string mPackageName;
        public string mPackagePath;
        public string mComponentName;
        public bool IsSingle;
        public bool IsTakeScreenShade;
        public bool mResident;
        public int mFillType;
        protected GComponent contentPane;

        public bool isShowing { get; private set; }

        public abstract void Init();
        public abstract void OnEnable();
        public abstract void OnDisable();
        public abstract void OnShow();
        public abstract void OnHide();
        public abstract void Realse();
        protected abstract void InitWidget();
        protected abstract void OnAddListener();
        protected abstract void OnRemoveListener();
        protected abstract void RealseWidget();

        public virtual void Update(float time)
        {
        }

        /// <summary>
        /// Builds the UI on the first show, then puts it on the stage.
        /// </summary>
        public void Show()
        {
            if (contentPane == null)
            {
                contentPane = UIPackage.CreateObject(mPackageName, mComponentName);
                InitWidget();
                OnAddListener();
            }
            GRoot.inst.AddChild(contentPane);
            isShowing = true;
            OnEnable();
            OnShow();
        }

        public void Hide()
        {
            if (isShowing)
            {
                isShowing = false;
                GRoot.inst.RemoveChild(contentPane);
                OnDisable();
                OnHide();
            }
        }

        public void Dispose()
        {
            Hide();
            if (contentPane != null)
            {
                OnRemoveListener();
                RealseWidget();
                contentPane = null;
            }
            Realse();
        }

        public void BringToFront()
        {
            GRoot.inst.AddChild(contentPane);
        }
    }

    public abstract class WindowBase<T> : WindowBase where T : GComponent
    {
        protected T ui => contentPane as T;
    }
}
