/*
 * A lazily created singleton maps window names to WindowBase objects. ShowWindow returns the
 * cached object, or finds the class by reflection, creates it and caches it, and then shows it.
 * CloseWindow hides a window and, unless it is resident, removes and disposes it. Update passes
 * the elapsed time only to windows that are showing, and Destroy disposes every cached window and
 * drops the singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NdGui;
using UnityEngine;

namespace GameProcess.View
{
    /// <summary>
    /// Opens windows by the name in their [Window] attribute; each is made once and kept while open,
    /// or for good when it is resident.
    /// </summary>
    public class WindowManager
    {
        private static WindowManager _ins;
        private readonly Dictionary<string, WindowBase> _windows = new Dictionary<string, WindowBase>();

        public static WindowManager Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new WindowManager();
                }

                return _ins;
            }
        }

        public WindowBase ShowWindow(string name, object data = null)
        {
            if (!_windows.TryGetValue(name, out WindowBase window))
            {
                // This scan runs on each show of a name that is not cached; if two classes share a
                // name, the order from GetTypes decides which one is made.
                Type type = typeof(WindowManager).Assembly.GetTypes()
                    .FirstOrDefault(t => t.GetCustomAttribute<WindowAttribute>()?.Name == name);
                if (type == null)
                {
                    Debug.LogError("Don't have window:" + name);
                    return null;
                }
                // The class needs a public parameterless constructor and must derive from
                // WindowBase, otherwise this line throws.
                window = (WindowBase)Activator.CreateInstance(type);
                _windows[name] = window;
            }
            window.Show();
            return window;
        }

        public void CloseWindow(string name)
        {
            if (_windows.TryGetValue(name, out WindowBase window))
            {
                window.Hide();
                if (!window.mResident)
                {
                    _windows.Remove(name);
                    window.Dispose();
                }
            }
        }

        public void Update(float time)
        {
            // ToArray copies the windows first, so a window whose Update opens or closes windows
            // does not break the enumeration of the dictionary.
            foreach (WindowBase window in _windows.Values.Where(w => w.isShowing).ToArray())
            {
                window.Update(time);
            }
        }

        public static void Destroy()
        {
            if (_ins != null)
            {
                foreach (WindowBase window in _ins._windows.Values)
                {
                    window.Dispose();
                }
                _ins = null;
            }
        }
    }
}
