// Stand-in for BS.GameLogin, the game server's login client: connector info and game clients are made in memory, nothing is dialled.
using System;
using BS.UserRole;
using GameNetClient;

namespace BS.GameLogin
{
    public interface IGameLifeCycle
    {
        void OnConnectServer(bool flag);
        void OnGameLogin(bool flag);
        void OnLoadConnectInfo(bool flag);
    }

    public class ConnectorServerInfo
    {
        public string instanceId;
    }

    public class GameLoginService
    {
        private INDGameClient _mqttClient;
        private IGameLifeCycle _cycle;
        private NDGameClient _gameClient;
        private ConnectorServerInfo _connectorInfo;

        public static GameLoginService Create(INDGameClient mqttClient, IGameLifeCycle cycle)
        {
            return new GameLoginService { _mqttClient = mqttClient, _cycle = cycle };
        }

        public void ConnectionMQTTServer(Action<bool> callback)
        {
            (_mqttClient as NDGameClient)?.Connect();
            callback?.Invoke(_mqttClient.IsConnected);
        }

        public bool SubcribeGamerServerInfo(long roleId, string tenantId, string appId)
        {
            return _mqttClient.IsConnected;
        }

        /// <summary>
        /// The connector serves one instance per scene; a role the server doesn't hold gets none.
        /// </summary>
        public void LoadConnectorInfo(long roleId, string lineId, ulong sceneId)
        {
            bool held = DefaultUserRoleServcie.HoldsRole(roleId);
            _connectorInfo = held ? new ConnectorServerInfo { instanceId = "scene_" + sceneId } : null;
            _cycle.OnLoadConnectInfo(held);
        }

        public ConnectorServerInfo GetConnectorServerInfo()
        {
            return _connectorInfo;
        }

        public void LoginGame(ulong roleId)
        {
            _gameClient = new NDGameClient();
            _gameClient.Connect();
            _cycle.OnConnectServer(true);
            _cycle.OnGameLogin(true);
        }

        public INDGameClient GetGameClient()
        {
            return _gameClient;
        }

        public void BreakLongConnection()
        {
            _gameClient?.DisConnect();
        }

        public void Releae()
        {
            BreakLongConnection();
            _mqttClient?.DisConnect();
        }
    }
}
