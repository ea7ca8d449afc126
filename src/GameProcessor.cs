/*
 * Lazily created singleton that owns the app's game process. Init loads the app and server
 * configs, publishes the app IDs, starts the login process, registers the default empty game part,
 * and subscribes to the common-tip and lottery messages; Quit undoes this. Most other members
 * forward to the server login process and return a neutral value once it has been released.
 */
using System;
using System.Collections.Generic;
using BS.GameLogin;
using BS.PubStruct;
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
    public class GameProcessor
    {
        public GameTasks.GameTasksPlugin TasksPlugin { get; private set; } = new GameTasks.GameTasksPlugin();
        public GameStorage.GameStoragePlugin StoragePlugin { get; private set; } =
            new GameStorage.GameStoragePlugin();
        #region 租户相关的状态
        /// <summary>
        /// Filled by LoadConfig during Init.
        /// </summary>
        public GameAppInfo AppConfig;
        public GameServer LoginConfig;
        #endregion

        private static GameProcessor _ins;
        /// <summary>
        /// Set to null by Quit and recreated by the next Init.
        /// </summary>
        private GameServerLoginProcess _loginProcess = new GameServerLoginProcess();
        private GamePartMgr _gamePartMgr = new GamePartMgr();

        private const string LS_APP_ID_KEY = "LS_AppID_KEY";
        private const string LS_APP_TENANT_ID_KEY = "3DLearningSpace_TenantId";
        private const string APP_CONFIG_PATH = "YearEndSummaryApp/Commonality/PublicStageLogic/Config/app.config";
        private const string SERVER_CONFIG_PATH = "YearEndSummaryApp/Commonality/PublicStageLogic/Config/server.config";
        private const string GRAPHIC_SETTING_CONFIG_INFO_PATH = "YearEndSummaryApp/Commonality/MainWinConfig/GraphicSettingConfig.json";
         
        public static Action ExitYearReport;
        
        private GameProcessor()
        {

        }

        /// <summary>
        /// Created on first access; the private constructor does nothing, so Init must be called
        /// separately.
        /// </summary>
        public static GameProcessor Instance
        {
            get
            {
                if (_ins == null)
                {
                    _ins = new GameProcessor();
                }

                return _ins;
            }
        }

        private void LoadConfig()
        {
            // Stays null when neither config location holds the server file.
            LoginConfig = ConfigUtil.LoadConfig<GameServer>(SERVER_CONFIG_PATH);

            AppConfig = ConfigUtil.LoadConfig<GameAppInfo>(APP_CONFIG_PATH);
            // The app config always ends up non-null, falling back to the defaults of GameAppInfo.
            if (AppConfig == null)
            {
                AppConfig = new GameAppInfo();
            }
            SRSingleton<DataCenterServer>.Instance.SetData<IAppInfo>("APP_INFO", AppConfig);
            ApplicationContext.Instance.GetBundle().PutValue(LS_APP_TENANT_ID_KEY, AppConfig.tenantID.ToString());
            ApplicationContext.Instance.GetBundle().PutValue(LS_APP_ID_KEY, AppConfig.appID);
        }

        public void Init()
        {
            NetEnvCheck.CheckIsInner(null);
            GraphicSetting.RefreshCommon();
            // Config must be loaded before the login process initializes.
            LoadConfig();
            
            // These recreate the objects that Quit nulled, so Init can run again after Quit.
            _loginProcess ??= new GameServerLoginProcess();
            TasksPlugin ??= new GameTasks.GameTasksPlugin();
            StoragePlugin ??= new GameStorage.GameStoragePlugin();
            _loginProcess.Init();
            // Quit cleared the part registry, so the empty part is registered again on each Init.
            PartsMgr.RegisterGamePart(new EmptyPart());
            // Hooks the UC login-finished message, which later starts the game-server login.
            PublicLogin.Init();

            AddListeners();
        }

        public void Quit()
        {
            _loginProcess?.Quit();
            _loginProcess = null;

            TasksPlugin?.Quit();
            TasksPlugin = null;

            StoragePlugin?.Quit();
            StoragePlugin = null;

            // The part manager itself is kept; only its parts and current part are cleared.
            _gamePartMgr?.Quit();

            RemoveListeners();
        }

        internal void LoginGameServer()
        {
            _loginProcess?.Start();
        }

        void AddListeners()
        {
            MessageHelper.MessageHelper.AddListener<CommonTipUIData>("BS.PubStruct.Common.ShowCommonTipUI", OpenCommonTipUI);
            MessageHelper.MessageHelper.AddListener<string>("BS.PubStruct.Common.OpenLotteryUrl", OpenLotteryUrl);
        }

        void RemoveListeners()
        {
            MessageHelper.MessageHelper.RemoveListener<CommonTipUIData>("BS.PubStruct.Common.ShowCommonTipUI", OpenCommonTipUI);
            MessageHelper.MessageHelper.RemoveListener<string>("BS.PubStruct.Common.OpenLotteryUrl", OpenLotteryUrl);
        }

        void OpenCommonTipUI(CommonTipUIData uidata)
        {
            if (uidata == null)
            {
                return;
            }

            // With neither a right label nor a right callback, a one-button popup is shown;
            // otherwise the two-button form is used.
            if (string.IsNullOrEmpty(uidata.RightBtnStr) && uidata.RightBtnCb == null)
            {
                DlgPopWindow.SetAction(uidata.ContentStr, uidata.LeftBtnStr, uidata.LeftBtnCb);
            }
            else
            {
                DlgPopWindow.SetAction(uidata.ContentStr, uidata.LeftBtnStr, uidata.RightBtnStr, uidata.LeftBtnCb, uidata.RightBtnCb, null);
            }
        }

        void OpenLotteryUrl(string url)
        {

            // Authorization data for the given host is appended before the link opens.
            UrlUtil.GoLotteryAction(url, "lottery.example");
        }

        public string LongNetInstanceId
        {
            get
            {
                // After Quit these read as an empty string or null instead of throwing.
                if (_loginProcess == null)
                {
                    return string.Empty;
                }

                return _loginProcess.LongNetInstanceId;
            }
        }

        public GamePartMgr PartsMgr
        {
            get
            {
                return _gamePartMgr;
            }
        }

        public void HandleDisconnect()
        {
            _loginProcess?.HandleDisconnect(10000);
        }

        public Surmmary.GameLogin.Model.GameRoleBaseInfo CurrentRoleInfo
        {
            get
            {
                if (_loginProcess == null)
                {
                    return null;
                }

                return _loginProcess.CurrentRoleInfo;
            }
        }

        public void CreateLongConnect(ulong sceneId)
        {
            _loginProcess?.CreateLongConnect(sceneId);
        }

        public void BreakLongConnect()
        {
            _loginProcess?.BreakLongConnect();
        }

        public void BreakNet()
        {
            _loginProcess?.BreakNet();
        }

        public ulong PublicStageSceneID
        {
            get
            {
                
                // The Windows editor and player use one scene ID, and all other platforms use the
                // other.
                if (Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.WindowsPlayer)
                {
                    return 20013;
                }
                else
                {
                    return 20015;
                }
            }
        }

        public void CreateRole(string name, Action<string> callback = null)
        {
            // These three call the login process without a null check, so they must not be used
            // after Quit.
            _loginProcess.CreateRole(name, callback);
        }
        public void LoadRNames(uint sex, Action<List<string>> callback = null)
        {
            _loginProcess.LoadRNames(sex, callback);
        }
        public void DetectName(string name, Action<string> callback = null)
        {
            _loginProcess.DetectName(name, callback);
        }
        /// <summary>
        /// Static face-SDK settings that PublicLogin reads when it initializes NDFaceAdapter.
        /// </summary>
        public struct FaceConfig
        {
            public static string AppName = "YearReport";
            public static string AppKey = "YOUR_FACE_APP_KEY";
            public static string AppVersion = "0.1";
        }
    }
}
