/*
 * Drives the game-server login sequence and keeps the resulting network clients, implementing the
 * callback interface that is handed to LSGameLogin. Init must run first, because it creates the
 * login object and listens for the relogin message; Start then asks for the server time, and
 * OnGetUCTime stores the clock offset and begins the login. As the login progresses, the callbacks
 * wrap the MQTT client and the game client in ChannelFilterClient and cache them under fixed
 * names. Once the short connection finishes, the tasks and storage plugins are initialised and
 * progress messages are broadcast. Failures and offline codes show a popup whose button switches
 * to the relogin game part, and disconnect handling tears down both clients and their cache
 * entries.
 */
using BS;
using BS.ChannelFilter;
using BS.GameEntityComponent;
using BS_GameCommon;
using GameProcess.View;
using GameStorage;
using GameTasks;
using LearningSpace.Store;
using SRFramework;
using System;
using System.Collections.Generic;
using Context;
using GameNetClient;
using LoginPlugin;
using UnityEngine;
using Surmmary.GameLogin.Model;
using NDFaceAdapter;

namespace GameProcess
{
    class GameServerLoginProcess : ILSGameLoginCycle
    {
        /// <summary>
        /// Set only when OnUserLogin receives a non-null user; BreakNet clears it.
        /// </summary>
        GameUserInfo userInfo;
        private LSGameLogin _gameLogin;
        /// <summary>
        /// Null before Init; otherwise this reads the role that the login object stores, which
        /// BreakNet clears.
        /// </summary>
        public GameRoleBaseInfo CurrentRoleInfo { get { if (_gameLogin == null) return null; return _gameLogin._currentRoleInfo; } }
        public void Init(){
            _gameLogin = new LSGameLogin(this);
            // Quit removes this listener using the same message name and handler.
            MessageHelper.MessageHelper.AddListener("3DLearningSpace_LoginPlugin_ReLogin", OnReLogin);
        }

        public void Quit()
        {
            MessageHelper.MessageHelper.RemoveListener("3DLearningSpace_LoginPlugin_ReLogin", OnReLogin);
        }

        public void Start()
        {
            // Login does not start here; it waits until the server time arrives in OnGetUCTime.
            BS.UserRole.UserRoleFactory.GetUcTime(OnGetUCTime);
        }

        public void BreakNet()
        {
            if (_gameLogin != null)
            {
                // The role info is cleared before the login object breaks its connection, so
                // CurrentRoleInfo returns null from this point on.
                _gameLogin._currentRoleInfo = null;
                this._gameLogin.BreakNet();
            }
            IsUserLog = false;
            userInfo = null;
            _gameClient = null;
            _httpMqttClient = null;
            // After these entries are removed, lookups by these names find nothing until a new
            // login caches fresh clients.
            GameClientCacheMgr.GetInstance().DelCacheClient("3DLearningSpace_HomeLandClient");
            GameClientCacheMgr.GetInstance().DelCacheClient("3DLearningSpace_MQTTHttpClient");
        }

        protected void OnGetUCTime(string time)
        {
            object ucToken = ApplicationContext.Instance?.GetBundle()?.GetValue("UserInfo.AccessToken");
            // A missing token is only logged, and the login continues.
            if (ucToken == null)
            {
                UnityEngine.Debug.LogError("GoTo Public Stage No Set Token to ApplicationContext");
            }
            Debug.Log("<color=yellow>Debug: get uc time: </color>" + time);
            // The stored offset is local time minus server time; for example, a local clock at
            // 10:00:05 and a server time of 10:00:00 give a span of five seconds. A time string
            // that cannot be parsed throws here, and the login does not start.
            DateTime ucTime = System.Convert.ToDateTime(time);
            ApplicationContext.Instance.GetBundle().PutValue("UserInfo.ClientServerTimeSpan", DateTime.Now - ucTime);

            // Removing the handler before adding it keeps exactly one subscription when
            // OnGetUCTime runs again on a later login.
            _gameLogin.FinishShortConnectCb -= OnFinishShortConnect;
            _gameLogin.FinishShortConnectCb += OnFinishShortConnect;
            _gameLogin.Login(GameProcessor.Instance.AppConfig, GameProcessor.Instance.LoginConfig);
        }

        public void OnUCLoad(UCUserInfo ucInfo)
        {
            UnityEngine.Debug.unityLogger.Log("MainFlow", "GetUCInfo Successs");
            // The MQTT client is wrapped here but is cached only when OnMQTTConnected fires.
            var client = _gameLogin.GetMQTTClient();
            var httpMqttClient = new ChannelFilterClient(client);
            // IsUserLog is read when the client is wrapped, so changing it later does not affect
            // clients that already exist.
            httpMqttClient.IsLog = IsUserLog;
            _httpMqttClient = httpMqttClient;
        }

        public void OnMQTTConnected()
        {
            UnityEngine.Debug.unityLogger.Log("MainFlow", "MQTT Connect Success");
            // Deleting before saving replaces any client left under this name by an earlier
            // connection.
            GameClientCacheMgr.GetInstance().DelCacheClient("3DLearningSpace_MQTTHttpClient");
            GameClientCacheMgr.GetInstance().SaveCacheClient(_httpMqttClient, "3DLearningSpace_MQTTHttpClient");

            LogUtil.Log($"{"LearningSpace.Login.ConnectMqttSuccess"},{string.Empty},{"LSGameLogicModule.OnMQTTConnected"}");
            MessageHelper.MessageHelper.BroadcastMsg("LearningSpace.Login.ConnectMqttSuccess");
        }

        private void OnFinishShortConnect()
        {
            GameTasks.InitData tasksInitData = new GameTasks.InitData();
            // Tasks and storage share the MQTT client cached in OnMQTTConnected, so they only get
            // a client if that callback ran before this one.
            tasksInitData.gameNet = GameNetClient.GameClientCacheMgr.GetInstance().GetCacheClient("3DLearningSpace_MQTTHttpClient");
            tasksInitData.appId = GameProcessor.Instance.AppConfig.AppID;
            tasksInitData.tenantId = GameProcessor.Instance.AppConfig.TenantID;
            tasksInitData.roleId = CurrentRoleInfo.roleID;
            GameProcessor.Instance.TasksPlugin.Initialize(tasksInitData);

            LearningSpace.Store.InitData storageInitData = new LearningSpace.Store.InitData();
            storageInitData.netClient = tasksInitData.gameNet;
            storageInitData.appId = GameProcessor.Instance.AppConfig.AppID;
            storageInitData.roleId = CurrentRoleInfo.roleID;
            GameProcessor.Instance.StoragePlugin.Initialize(storageInitData);
            GameEntityManager.Worker = new NDFaceAdapter.CharactorCreator();

            // 从跨年亭重进进入公共场景
            if (!_gameLogin.IsFirstLogin)
            {
                // Only a repeat login switches straight to the public stage part here; on the
                // first login, acting on the broadcast below is left to its listeners.
                GameProcessor.Instance.PartsMgr.ChangeGamePart("GamePart_PublicStage");
            }

            // 短连接走完，可体面进入公共场景，通知外部
            MessageHelper.MessageHelper.BroadcastMsg("Msg_FinishShortConnect");
        }

        public void OnConnectServer(INDGameClient client)
        {
            UnityEngine.Debug.unityLogger.Log("MainFlow", "Connect Game Server Successs");

            // Each game-server connection replaces the cached game client stored under its fixed
            // name.
            ChannelFilterClient gameClient = new ChannelFilterClient(client);
            gameClient.IsLog = IsUserLog;
            _gameClient = gameClient;
            GameClientCacheMgr.GetInstance().DelCacheClient("3DLearningSpace_HomeLandClient");
            GameClientCacheMgr.GetInstance().SaveCacheClient(_gameClient, "3DLearningSpace_HomeLandClient");

            MessageHelper.MessageHelper.BroadcastMsg("LearningSpace.Login.ConnectGameSuccess");
        }

        public void OnUserLogin(GameUserInfo userInfo)
        {
            // A null user means the login failed; the popup's button sends the game to the relogin
            // part.
            if (userInfo != null)
            {
                UnityEngine.Debug.unityLogger.Log("MainFlow", "User Login Successs");
                this.userInfo = userInfo;
            }
            else
            {
                UnityEngine.Debug.unityLogger.Log("MainFlow", "GameUser Login Failture");

                string tip = "获取游戏用户数据异常";
                DlgPopWindow.SetAction(tip, "确定", () =>
                {
                    GameProcessor.Instance.PartsMgr.ChangeGamePart("GamePart_ReLogin");
                });
            }
        }

        public void OnGameLogin(GameRoleBaseInfo roleInfo)
        {
            if (roleInfo != null)
            {
                UnityEngine.Debug.unityLogger.Log("MainFlow", "Game Long Connect Successs");

                // Both messages go out only when a role came back.
                MessageHelper.MessageHelper.BroadcastMsg("3DLearningSpace_LoginPlugin_Login");

                MessageHelper.MessageHelper.BroadcastMsg("LearningSpace.Login.HadSelectRole");
            }
            else
            {
                UnityEngine.Debug.unityLogger.Log("MainFlow", "Game Long Connect Failture");

                string tip = "登录游戏服务器异常";
                DlgPopWindow.SetAction(tip, "确定", () =>
                {
                    GameProcessor.Instance.PartsMgr.ChangeGamePart("GamePart_ReLogin");
                });
            }
        }

        public void OnGameOffline(int code)
        {
            string tip = string.Empty;
            // Code 1 is logged as a network error and code 3 as a login from elsewhere. A network
            // error that arrives while a disconnect is being handled, or any other code, leaves
            // the tip empty, so no popup appears.
            if (code == 1)
            {
                if (!isHandingDisconnect)
                {
                    UnityEngine.Debug.unityLogger.Log("MainFlow", "Game Offline : Net Error");

                    tip = "网络异常";
                }
            }
            else if (code == 3)
            {
                tip = "用户在其他地方登陆";
                UnityEngine.Debug.unityLogger.Log("MainFlow", "Game Offline : ReLogin");
            }
            if (!string.IsNullOrEmpty(tip))
            {
                DlgPopWindow.SetAction(tip, "确定", () =>
                {
                    GameProcessor.Instance.PartsMgr.ChangeGamePart("GamePart_ReLogin");
                });
            }
        }

        public void CreateLongConnect(ulong sceneId)
        {
            MessageHelper.MessageHelper.BroadcastMsg("Msg_MainFlow", "服务器连接中...");
            // If Init has not run, only the broadcast happens.
            _gameLogin?.CreateLongConnect(sceneId);
        }

        public void BreakLongConnect()
        {
            _gameLogin?.BreakLongConnect();
        }

        #region 断连处理

        /// <summary>
        /// 连接中断处理
        /// </summary>
        public void HandleDisconnect(uint tip = 10000u)
        {
            // The flag blocks repeat calls while the teardown is running; ReLoginHandler clears it
            // again at the end.
            if (!isHandingDisconnect)
            {
                isHandingDisconnect = true;
                HandleDisConnectImp(tip);
            }
        }

        private void HandleDisConnectImp(uint tip)
        {
            // Any scene change in progress is stopped before the clients are torn down.
            MessageHelper.MessageHelper.BroadcastMsg("LearningSpace_SceneManager.StopChangeScene");
            UnityEngine.Debug.unityLogger.Log("MainFlow", "NetDisConnect");

            ReLoginHandler();
        }

        /// <summary>
        /// 处理连接中断
        /// </summary>
        private void ReLoginHandler()
        {
            // Only clients that are still connected are disconnected; the fields keep their
            // references.
            if (_gameClient != null && _gameClient.IsConnected)
            {
                Debug.Log("_gameClient Disconnect");
                _gameClient.DisConnect();
            }

            if (_httpMqttClient != null && _httpMqttClient.IsConnected)
            {
                Debug.Log("_httpMqttClient DisConnect");
                _httpMqttClient.DisConnect();
            }
            // From this point, HandleDisconnect accepts a new disconnect again.
            isHandingDisconnect = false;
            
            GameClientCacheMgr.GetInstance().DelCacheClient("3DLearningSpace_HomeLandClient");
            GameClientCacheMgr.GetInstance().DelCacheClient("3DLearningSpace_MQTTHttpClient");
            MessageHelper.MessageHelper.BroadcastMsg("3DLearningSpace_LoginPlugin_LoginOut");
        }

        #endregion
        
        public void OnCheckInvite(bool flag)
        {

        }
        
        /// <summary>
        /// A relogin from the message runs the same teardown as a disconnect, but without the
        /// StopChangeScene broadcast and without setting the reentry flag.
        /// </summary>
        private void OnReLogin()
        {
            LogUtil.Log($"{"3DLearningSpace_LoginPlugin_ReLogin"},{string.Empty},{"LSGameLogicModule.OnReLogin"}");
            ReLoginHandler();
        }



        /// <summary>
        /// Empty before Init; otherwise the instance ID held by the login object.
        /// </summary>
        public string LongNetInstanceId { get { if (_gameLogin == null) return string.Empty; return _gameLogin.CurrentInstanceID; } }
        bool IsUserLog = false;
        INDGameClient _gameClient = null;
        INDGameClient _httpMqttClient = null;

        /// <summary>
        /// True only while HandleDisconnect runs its teardown; it also suppresses the network-error
        /// popup in OnGameOffline.
        /// </summary>
        bool isHandingDisconnect = false;
        #region 角色

        /// <summary>
        /// This method and the two below forward straight to the login object, so Init has to run
        /// first.
        /// </summary>
        public void CreateRole(string name, Action<string> callback) 
        {
            _gameLogin.CreateRole(name, callback);
        }

        public void LoadRNames(uint sex, Action<List<string>> callback)
        {
            _gameLogin.LoadRNames(sex, callback);
        }

        public void DetectName(string name, Action<string> callback)
        {
            _gameLogin.DetectName(name, callback);
        }

        #endregion

    }
}
