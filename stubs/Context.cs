// Stand-in for Context, the app's shared value bundle that the modules hand values on through.
using System.Collections.Generic;

namespace Context
{
    public class Bundle
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutValue(string key, object value)
        {
            _values[key] = value;
        }

        public object GetValue(string key)
        {
            return _values.TryGetValue(key, out object value) ? value : null;
        }

        public T GetValue<T>(string key)
        {
            return GetValue(key) is T value ? value : default(T);
        }
    }

    public class ApplicationContext
    {
        private static ApplicationContext _ins;
        private readonly Bundle _bundle = new Bundle();

        public static ApplicationContext Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new ApplicationContext();
                }

                return _ins;
            }
        }

        public Bundle GetBundle()
        {
            return _bundle;
        }
    }
}
