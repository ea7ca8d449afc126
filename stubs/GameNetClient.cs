// Stand-in for GameNetClient, the app's network clients: a client is a connection state that raises its events; nothing is dialled.
using System;
using System.Collections.Generic;

namespace GameNetClient
{
    public interface INDGameClient
    {
        bool IsConnected { get; }
        event Action OnDisconnect;
        event Action<string> OnErrorConnect;
        void DisConnect();
    }

    public class NDGameClient : INDGameClient
    {
        public bool IsConnected { get; private set; }
        public event Action OnDisconnect;
        public event Action<string> OnErrorConnect;

        public void Connect()
        {
            IsConnected = true;
        }

        public void DisConnect()
        {
            if (IsConnected)
            {
                IsConnected = false;
                OnDisconnect?.Invoke();
            }
        }
    }

    public class GameClientCacheMgr
    {
        private static GameClientCacheMgr _ins;
        private readonly Dictionary<string, INDGameClient> _clients = new Dictionary<string, INDGameClient>();

        public static GameClientCacheMgr GetInstance()
        {
            if (_ins == null)
            {
                _ins = new GameClientCacheMgr();
            }

            return _ins;
        }

        public void SaveCacheClient(INDGameClient client, string key)
        {
            _clients[key] = client;
        }

        public INDGameClient GetCacheClient(string key)
        {
            return _clients.TryGetValue(key, out INDGameClient client) ? client : null;
        }

        public void DelCacheClient(string key)
        {
            _clients.Remove(key);
        }
    }
}
