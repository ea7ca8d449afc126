/*
 * Reacts to the UC login-finished message. It fills account values in the ApplicationContext
 * bundle, starts the face SDK, and then starts the game-server login through GameProcessor.
 */
using System;
using BS_GameCommon;
using BS.UserRole;
using BS.PubStruct.App.Model;
using Context;
using SRFramework.DataCenter;
using UnityEngine;
using BS.PubStruct.Common;
using BS.PubStruct.Login.Model;
using GameNetClient;
using GameProcess.View;
using GameTasks;
using NDFaceAdapter;
using GameStorage;
using MessageHelper;
using NDAssertFileUtil;

namespace GameProcess
{
    public class PublicLogin
    {
        public static void Init()
        {
            // Removing before adding keeps a single subscription however many times Init runs.
            MessageHelper.MessageHelper.RemoveListener("OnUserInfoUpdate.LoginUCFinished", OnLoginSuccessMMOEvent);
            MessageHelper.MessageHelper.AddListener("OnUserInfoUpdate.LoginUCFinished", OnLoginSuccessMMOEvent);
        }

        private static void OnLoginSuccessMMOEvent()
        {
            OnLoginSuccessEvent();
        }

        private static void OnLoginSuccessEvent()
        {
            string userName = ApplicationContext.Instance.GetBundle().GetValue<string>("UserInfo.UserName");
            DateTime serverTime = ApplicationContext.Instance.GetBundle().GetValue<DateTime>("UserInfo.ServerTime");

            ApplicationContext.Instance.GetBundle().PutValue("UserInfo.AccountType", 1);
            ApplicationContext.Instance.GetBundle().PutValue("UserInfo.ExpiresAt", null);
            // Sets the UserInfo.UCHost key, which LSGameLogin reads when it handles UC login.
            ApplicationContext.Instance.GetBundle().PutValue("UserInfo.UCHost", "auth-api.example");

            // Same remove-then-add pattern, so repeated logins do not stack tip handlers.
            NDFaceHelper.OnTipsEvent -= TipsEvent;
            NDFaceHelper.OnTipsEvent += TipsEvent;
            
            string appName = GameProcessor.FaceConfig.AppName;
            string appKey = GameProcessor.FaceConfig.AppKey;
            string appVersion = GameProcessor.FaceConfig.AppVersion;
            // The callback ignores result, so login data is set and "InitNDFaceFinish" is
            // broadcast whether or not init succeeded.
            Action<bool> callback = (bool result) =>
            {
                NDFaceHelper.SetLoginData();
                MessageHelper.MessageHelper.BroadcastMsg("InitNDFaceFinish");
            };
            NDFaceAdapter.NDFaceAdapter.Init(appName, appKey, appVersion, callback);

            NdGuiPath.SetDataPath(GamePath.ABRoot + "/ui");
            // Game-server login starts at once, without waiting for the face SDK callback.
            GameProcessor.Instance.LoginGameServer();
        }

        /// <summary>
        /// Shows SDK tips in a one-button popup, passing callback as that button's action.
        /// </summary>
        private static void TipsEvent(string msg, Action callback)
        {
            DlgPopWindow.SetAction(msg,"确定",callback);
        }
    }
}
