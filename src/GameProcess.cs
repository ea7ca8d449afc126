/*
 * Drives the login chain from account to game for one user. LSGameLogin creates a user-role
 * service from the app and server settings and passes itself in as the lifecycle callback target.
 * It then reacts as the service reports UC info, user data, roles, connector info, server
 * connection and game login. Along the way it starts MQTT, publishes user and role data to
 * DataCenterServer and the ApplicationContext bundle, and reports each milestone to an
 * ILSGameLoginCycle. The second namespace holds the serializable app and server settings and thin
 * wrappers that adapt service user data to the public interfaces.
 */
using System;
using System.Collections.Generic;
using System.Security;
using BS.GameLogin;
using BS.PubStruct.App.Model;
using BS.PubStruct.Common;
using BS.PubStruct.Login.Model;
using BS.UserRole;
using GameNetClient;
using GameProcess.View;
using GameTasks;
using GameStorage;
using NdGui;
using NDFaceAdapter;
using Context;
using SRFramework.DataCenter;
using UnityEngine;
using BS_GameCommon;
using MessageHelper;

namespace GameProcess
{
    /// <summary>
    /// Login must run first, because nearly every other method uses the user-role service it
    /// creates. The connector and game-login steps also need the login service made in OnLoadUCInfo
    /// and the role stored by LoginGame.
    /// </summary>
    public class LSGameLogin : IUCUserLoginLifeCycle, IUserLoginLifeCycle, IGameLifeCycle
    {
        protected ILSGameLoginCycle _cycle;
        private GameAppInfo _appInfo;
        private GameServer _config;
        private DefaultUserRoleServcie _userRoleService;
        private GameLoginService _gameLoginService;

        /// <summary>
        /// Network client taken from the user-role service; its error and disconnect events are
        /// hooked once MQTT connects.
        /// </summary>
        private INDGameClient _httpMqttClient;
        //框架Client
        private INDGameClient _gameClient;
        private RoleInfo _roleInfo;

        /// <summary>
        /// Set by LoginGame and kept after publishing, as the role currently logged in.
        /// </summary>
        internal Surmmary.GameLogin.Model.GameRoleBaseInfo _currentRoleInfo;

        /// <summary>
        /// Codes passed to OnGameOffline: NET_ERROR for an MQTT connection error, OFFLINE for an
        /// MQTT disconnect, and REP_LGOIN from OnRepLogin.
        /// </summary>
        public const int NET_ERROR = 1;
        public const int OFFLINE = 2;
        public const int REP_LGOIN = 3;

        /// <summary>
        /// Invoked at the end of LoginGame, after the role has been stored and published.
        /// </summary>
        internal Action FinishShortConnectCb;

        public INDGameClient GetMQTTClient()
        {
            return _httpMqttClient;
        }

        public INDGameClient GetGameClient()
        {
            return _gameClient;
        }

        public string CurrentInstanceID { get; set; } = null;

        /// <summary>
        /// Set by Login so that OnAddRole logs in with only the first role added afterwards.
        /// </summary>
        protected bool _isTriggerLogin = false;
        /// <summary>
        /// Cleared when the account already has a role, and set when it has none and is sent to
        /// role setup.
        /// </summary>
        public bool IsFirstLogin = true;

        public LSGameLogin(ILSGameLoginCycle lifeCycel)
        {
            _cycle = lifeCycel;
        }

        public void CheckInviteCode(string code, Action<string> callback)
        {
            _userRoleService.CheckInviteCode(code, callback);
        }

        public void TriggerLogin()
        {
            _userRoleService.OnUserLogin(true);
        }

        public void Login(GameAppInfo appInfo, GameServer config)
        {
            _appInfo = appInfo;
            _config = config;
            
            // The factory result is cast with "as", so a service of any other type leaves this
            // null and the next line throws.
            _userRoleService = UserRoleFactory.Create(appInfo.tenantID, appInfo.appID, _config.HttpServer,
                    _config.HttpPort, _config.MqttServer, _config.MqttPort, _config.MqttUser, _config.MqttPwd) as DefaultUserRoleServcie;
            // From here on the service calls back into this object through its lifecycle
            // interfaces.
            _userRoleService.ManulLogin(this);
            _isTriggerLogin = true;
        }

        public void LoginOut()
        {
        }

        #region UC Login

        public void OnLoadUCInfo()
        {
            var ucUerInfo = _userRoleService.GetUCInfo();
            // Without UC info nothing is set up: there is no login service and no MQTT connection,
            // so later steps that use _gameLoginService cannot run.
            var flag = !(ucUerInfo == null);
            if (flag)
            {
                _httpMqttClient = _userRoleService.GetNet();
                // OnHandleUCLogin and StartMqttService both use this service, so it must exist
                // before they run.
                _gameLoginService = GameLoginService.Create(_httpMqttClient, this);
                OnHandleUCLogin(ucUerInfo);
                StartMqttService();
            }

            Debug.Log(string.Format("Load UC Info: {0}", flag));
        }

        public void OnUserLogin(bool flag)
        {
            // On failure the cycle receives null, and its handler has to treat that as a failed
            // user login.
            GameUserInfo gameUserInfo = null;
            if (flag)
            {
                var serInfo = _userRoleService.GetUserInfo();
                gameUserInfo = new GameUserInfo(serInfo);
                // The user ID is cast to int before it is stored in the bundle.
                ApplicationContext.Instance.GetBundle().PutValue("3DLearningSpace_UserID", (int)serInfo.UserID);
                ApplicationContext.Instance.GetBundle().PutValue("3DLearningSpace_UserNickName", serInfo.NickName);
            }

            _cycle?.OnUserLogin(gameUserInfo);
        }

        #endregion

        #region Role Login

        public void OnLoadAllRoleInfo(bool flag)
        {
            if (flag)
            {
                // Only the account's first role is used; with no role the game switches to
                // "GamePart_PersonalSpace".
                var roleInfo = _userRoleService.GetFirstRole();
                if (roleInfo != null)
                {
                    IsFirstLogin = false;
                    LoginGame(roleInfo);
                }
                else
                {
                    IsFirstLogin = true;
                    GameProcessor.Instance.PartsMgr.ChangeGamePart("GamePart_PersonalSpace");
                }
            }
        }

        public void OnAddRole(RoleInfo info)
        {
            // Clearing the flag first means a second role added in the same session does not start
            // a second login.
            if (info != null && _isTriggerLogin)
            {
                _isTriggerLogin = false;
                LoginGame(info);
            }
        }

        public void OnCheckInviteCode(bool flag)
        {
            _cycle?.OnCheckInvite(flag);
        }

        public void OnConnectServer(bool flag)
        {
            if (flag)
            {
                _gameClient = _gameLoginService.GetGameClient();
                _cycle?.OnConnectServer(_gameClient);
            }
        }

        public void OnGameLogin(bool flag)
        {
            Surmmary.GameLogin.Model.GameRoleBaseInfo roleInfo = null;
            // _roleInfo comes from LoginGame; without it the cycle receives null even when flag is
            // true.
            if (flag && _roleInfo != null)
            {
                roleInfo = new Surmmary.GameLogin.Model.GameRoleBaseInfo(_roleInfo);
                SRSingleton<DataCenterServer>.Instance.SetData<BS.PubStruct.Role.Model.IRoleBaseInfo>("ROLE_BASE_INFO",
                    roleInfo);
                // Later partial updates for this role go through OnUpdateRoleInfo back into the
                // user-role service.
                _userRoleService.RoleProvider.SubscribeUpdateInfo(roleInfo.roleID, OnUpdateRoleInfo);
            }

            _cycle?.OnGameLogin(roleInfo);
        }

        protected void OnUpdateRoleInfo(RolePartialInfo partialInfo)
        {
            _userRoleService.UpdateRoleInfo(partialInfo.roleID, partialInfo);
        }

        public void OnLoadConnectInfo(bool flag)
        {
            if (flag)
            {
                var info = _gameLoginService.GetConnectorServerInfo();

                // Game login goes ahead only once a connector with an instance ID is known; that
                // ID is kept in CurrentInstanceID. Otherwise the request is only logged and
                // nothing retries.
                if (info != null && !string.IsNullOrEmpty(info.instanceId))
                {
                    CurrentInstanceID = info.instanceId;
                    // Reads _roleInfo, so LoginGame must have run before connector info arrives.
                    _gameLoginService.LoginGame((ulong)_roleInfo.RoleID);
                    return;
                }
            }

            Debug.Log("<color=red>load connector info is busy now </color>");
        }

        public void CreateLongConnect(ulong sceneId)
        {
            // The result comes back later through OnLoadConnectInfo.
            _gameLoginService.LoadConnectorInfo(_roleInfo.RoleID, null, sceneId);
        }

        public void BreakLongConnect()
        {
            _gameLoginService.BreakLongConnection();
        }
        #endregion

        #region Mqtting

        protected void OnMQttOfflineGame()
        {
            OnOfflineGame(OFFLINE);
        }

        protected void OnMQttNetError()
        {
            OnOfflineGame(NET_ERROR);
        }

        public void OnRepLogin()
        {
            Debug.Log("------------------------------------------==================================================== +relogin");
            _cycle?.OnGameOffline(REP_LGOIN);
        }

        public void OnOfflineGame(int code)
        {
            Debug.Log("game offline: " + code);
            _cycle?.OnGameOffline(code);
        }

        public void OnNetError(string route, int code, string msg)
        {
            // Only a 500 with a message from the get-connector gateway route is handled here.
            // Confirming the popup moves the game to "GamePart_ReLogin".
            if (route == "v0.1/api/gate/gate/actions/get_connector" && code == 500 && !string.IsNullOrEmpty(msg))
            {
                var errorMsg = "获取游戏网关异常";
                DlgPopWindow.SetAction(errorMsg, "确定",
                    () =>
                    {
                        GameProcessor.Instance.PartsMgr.ChangeGamePart("GamePart_ReLogin");
                    });
            }
        }
        #endregion

        protected void LoginGame(RoleInfo info)
        {
            // A failed subscription is only logged; the role is still stored and published.
            var flag =
                _gameLoginService.SubcribeGamerServerInfo(info.RoleID, _appInfo.tenantID, _appInfo.appID);
            if (!flag)
            {
                Debug.LogError("订阅MQTT游戏服务器信息异常");
            }
            _roleInfo = info;
            var roleInfo = new Surmmary.GameLogin.Model.GameRoleBaseInfo(_roleInfo);
            SRSingleton<DataCenterServer>.Instance.SetData<BS.PubStruct.Role.Model.IRoleBaseInfo>("ROLE_BASE_INFO",
                roleInfo);
            _currentRoleInfo = roleInfo;
            ApplicationContext.Instance.GetBundle().PutValue("3DLearningSpace_RoleID", roleInfo.roleID);
            // With no callback assigned, the short-connection stage simply ends here.
            FinishShortConnectCb?.Invoke();
        }

        public static bool IsNumeric(string value)
        {
            // Optional sign, digits, optional point, digits: "123" and "-4.5" match, "12a" does
            // not.
            return !string.IsNullOrEmpty(value) && System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?\d*[.]?\d*$");
        }

        public void CreateRole(string name = null,Action<string> callback = null)
        {
            // Nothing happens, and the callback is not invoked, when Login has not run or the
            // service has no UC info.
            if (_userRoleService != null)
            {
                var ucInfo = _userRoleService.GetUCInfo();
                if (ucInfo != null)
                {
                    var uid = ucInfo.UserId;
                    if (!IsNumeric(uid))
                    {
                        Debug.LogError("create role error!");
                        callback?.Invoke("create role error!");
                        return;
                    }

                    if (string.IsNullOrEmpty(name))
                    {
                        name = ucInfo.NickName;
                    }
                    Debug.Log("create role " + ucInfo.NickName + " -- " + uid);
                    // The sex defaults to 1. A stored gender of "2" switches it to 2, while "0",
                    // "1", any other value or a failed read keep 1.
                    var sex = 1u;
                    
                    try {
                        var genderObj = ApplicationContext.Instance?.GetBundle()?.GetValue("UserInfo.Gender");
                        string gender = genderObj != null ? genderObj.ToString() : null;
                        if (!string.IsNullOrEmpty(gender) && "0" != gender) {
                            if (gender == "1")
                            {
                                sex = 1u; // 男
                            }
                            else if (gender == "2")
                            {
                                sex = 2u; // 女
                            }
                        }
                    }
                    catch (Exception) {
                        Debug.LogError("can't get UserInfo.Gender from ApplicationContext, use default male");
                    }
                    // The callback receives the service's error message; an empty message together
                    // with a role means success.
                    _userRoleService.CreateRole(name, sex, uid, (errMsg, roleInfo) =>
                    {
                        callback?.Invoke(errMsg);

                        if (string.IsNullOrEmpty(errMsg) && roleInfo != null)
                        {
                            Debug.Log("<color=yellow>create role success!</color>");
                        }
                    });
                }
            }
        }

        protected void StartMqttService()
        {
            // If the connection fails, no handlers are hooked and the cycle is not told.
            _gameLoginService.ConnectionMQTTServer((flag) =>
            {
                if (flag)
                {
                    SetMQTTClient();
                    _cycle?.OnMQTTConnected();
                    Debug.Log("<color=yellow>链接MQTT服务器成功！</color>");
                }
            });
        }


        protected void SetMQTTClient()
        {
            // Each call adds another pair of handlers, mapping a connection error to NET_ERROR and
            // a disconnect to OFFLINE.
            _httpMqttClient.OnErrorConnect += (error) =>
            {
                OnMQttNetError();
            };
            _httpMqttClient.OnDisconnect += () =>
            {
                OnMQttOfflineGame();
            };
        }


        #region UC Methods

        protected void OnHandleUCLogin(BS.UserRole.UCUserInfo userInfo)
        {
            // The wrapper's names and host are overwritten with bundle values before it is
            // published as "UC_USER_INFO" and handed to the cycle.
            var info = new GameProcess.UCUserInfo(userInfo);
            var loginTypeValue = ApplicationContext.Instance.GetBundle().GetValue("LoginType");
            var nickNameValue = ApplicationContext.Instance.GetBundle().GetValue("UserInfo.NickName");
            var userNameValue = ApplicationContext.Instance.GetBundle().GetValue("UserInfo.UserName");
            var ucHostValue = ApplicationContext.Instance.GetBundle().GetValue("UserInfo.UCHost");
            Debug.Log($"nickname: {nickNameValue} -- user name : {userNameValue}");
            info.NickName = nickNameValue?.ToString();
            info.UserName = userNameValue?.ToString();
            // UserInfo.UCHost must be present in the bundle, because unlike the names it is read
            // without a null check.
            info.UCHost = ucHostValue.ToString();
            info.AccessType = GetAccessType();
            SRSingleton<DataCenterServer>.Instance.SetData<BS.PubStruct.Login.Model.IUCUserInfo>("UC_USER_INFO", info);
            _cycle?.OnUCLoad(info);
        }

        protected string GetAccessType()
        {
            return "ND";
        }

        public void LoadRNames(uint sex, Action<List<string>> callback)
        {
            _userRoleService.LoadRNames(sex, callback);
        }

        public void DetectName(string name, Action<string> callback)
        {
            _userRoleService.DetectDupName(name, callback);
        }

        #endregion

        public void BreakNet()
        {
            // Only the network side is dropped; _userRoleService and the app and server settings
            // stay as they were.
            _gameLoginService?.Releae();
            _gameLoginService = null;
            _httpMqttClient = null;
            _gameClient = null;
            _roleInfo = null;
        }
    }
}

namespace GameProcess
{
    /// <summary>
    /// Serializable so JsonUtility can fill it from the app config. A new instance uses "3" for
    /// both IDs, and the properties below expose them to IAppInfo.
    /// </summary>
    [Serializable]
    public class GameAppInfo : IAppInfo
    {
        //平台给的统一固定值
        public string TenantID = "3";
        //平台给的统一固定值
        public string AppID = "3";
        public bool IsUseUShow = true;

        public bool DirectlyEnterMMO = true;

        public string tenantID
        {
            get => TenantID;
        }

        public string appID
        {
            get => AppID;
        }
    }

    /// <summary>
    /// 登录配置信息
    /// </summary>
    [Serializable]
    public class GameLoginConfig
    {
        public GameServer[] ServerList;
    }

    [Serializable]
    public class GameServer
    {
        /// <summary>
        /// Connection settings read from the server config and passed one by one to
        /// UserRoleFactory.Create.
        /// </summary>
        public string UCHost = "";
        public string HttpServer = "";

        public int HttpPort = 0;

        public string MqttServer = "";

        /// <summary>
        /// mqtt端口号
        /// </summary>
        public int MqttPort = 0;

        public string MqttUser = "";

        public string MqttPwd = "";
    }

    /// <summary>
    /// Wraps service user data by storing it as the base class's proxy.
    /// </summary>
    public class GameUserInfo : UserInfo
    {
        public GameUserInfo(UserInfo info)
        {
            _proxy = info;
        }
    }

    /// <summary>
    /// The explicit interface members forward each IUCUserInfo read to the matching base property.
    /// </summary>
    public class UCUserInfo : BS.UserRole.UCUserInfo, IUCUserInfo
    {
        internal UCUserInfo(BS.UserRole.UCUserInfo userInfo)
        {
            _proxy = userInfo;
        }

        string IUCUserInfo.UserId
        {
            get => base.UserId;
        }

        string IUCUserInfo.UserName
        {
            get => base.UserName;
        }

        string IUCUserInfo.NickName
        {
            get => base.NickName;
        }

        string IUCUserInfo.AccessToken
        {
            get => base.AccessToken;
        }

        string IUCUserInfo.RefreshToken
        {
            get => base.RefreshToken;
        }

        string IUCUserInfo.MacKey
        {
            get => base.MacKey;
        }

        string IUCUserInfo.UCHost
        {
            get => base.UCHost;
        }

        string IUCUserInfo.AccessType
        {
            get => base.AccessType;
        }

        int IUCUserInfo.UCEnvType
        {
            get => base.UCEnvType;
        }
    }
}
