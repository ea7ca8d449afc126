// Stand-in for MessageHelper, the app's message bus: listeners by key, with no argument or one.
using System;
using System.Collections.Generic;

namespace MessageHelper
{
    public static class MessageHelper
    {
        private static readonly Dictionary<string, Delegate> _listeners = new Dictionary<string, Delegate>();

        public static void AddListener(string key, Action listener)
        {
            Add(key, listener);
        }

        public static void AddListener<T>(string key, Action<T> listener)
        {
            Add(key, listener);
        }

        public static void RemoveListener(string key, Action listener)
        {
            Remove(key, listener);
        }

        public static void RemoveListener<T>(string key, Action<T> listener)
        {
            Remove(key, listener);
        }

        public static void BroadcastMsg(string key)
        {
            (Get(key) as Action)?.Invoke();
        }

        public static void BroadcastMsg<T>(string key, T arg)
        {
            (Get(key) as Action<T>)?.Invoke(arg);
        }

        private static Delegate Get(string key)
        {
            return _listeners.TryGetValue(key, out Delegate listeners) ? listeners : null;
        }

        private static void Add(string key, Delegate listener)
        {
            _listeners[key] = Delegate.Combine(Get(key), listener);
        }

        private static void Remove(string key, Delegate listener)
        {
            _listeners[key] = Delegate.Remove(Get(key), listener);
        }
    }
}
