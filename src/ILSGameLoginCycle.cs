/*
 * Callbacks a login flow receives at each stage: OnUCLoad, MQTT connection, server connection,
 * user and game login, offline code and invite check.
 */
using GameNetClient;
using Surmmary.GameLogin.Model;

namespace GameProcess
{
    public interface ILSGameLoginCycle
    {
        void OnUCLoad(UCUserInfo ucInfo);

        void OnMQTTConnected();
        void OnConnectServer(INDGameClient client);
        void OnUserLogin(GameUserInfo userInfo);
        void OnGameLogin(GameRoleBaseInfo roleInfo);
        void OnGameOffline(int code);
        void OnCheckInvite(bool flag);
    }
}
