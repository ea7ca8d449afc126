// Stand-in for SRFramework: singletons, the data centre kept by key, and its message centre, which posts on the app's message bus.
using System.Collections.Generic;

namespace SRFramework.DataCenter
{
    public class SRSingleton<T> where T : new()
    {
        private static T _ins;

        public static T Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new T();
                }

                return _ins;
            }
        }
    }

    public class DataCenterServer
    {
        private readonly Dictionary<string, object> _data = new Dictionary<string, object>();

        public void SetData<T>(string key, T value)
        {
            _data[key] = value;
        }

        public T GetData<T>(string key)
        {
            return _data.TryGetValue(key, out object value) && value is T data ? data : default(T);
        }
    }
}

namespace SRFramework.MsgCenter
{
    public static class MsgHelper
    {
        public static void Broadcast<T>(string key, T arg)
        {
            MessageHelper.MessageHelper.BroadcastMsg(key, arg);
        }
    }
}
