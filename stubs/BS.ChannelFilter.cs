// Stand-in for BS.ChannelFilter: a client wrapper that can log the traffic of the client it wraps.
using System;
using GameNetClient;

namespace BS.ChannelFilter
{
    public class ChannelFilterClient : INDGameClient
    {
        private readonly INDGameClient _client;

        public ChannelFilterClient(INDGameClient client)
        {
            _client = client;
        }

        public bool IsLog { get; set; }
        public bool IsConnected => _client.IsConnected;

        public event Action OnDisconnect
        {
            add { _client.OnDisconnect += value; }
            remove { _client.OnDisconnect -= value; }
        }

        public event Action<string> OnErrorConnect
        {
            add { _client.OnErrorConnect += value; }
            remove { _client.OnErrorConnect -= value; }
        }

        public void DisConnect()
        {
            if (IsLog)
            {
                UnityEngine.Debug.Log("ChannelFilterClient DisConnect");
            }
            _client.DisConnect();
        }
    }
}
