/*
 * Exercises the login flow through process-wide singletons. Fixture.HandOff logs a user in and
 * returns the user id, and GameProcessor.Instance creates roles and opens or breaks connections.
 * The tests then check which game parts were entered, which broadcast message names arrived and in
 * what order, what landed in the Bundle and the DataCenterServer, and which network clients sit in
 * the client cache. Because that state carries over between tests, each test reads counters such
 * as Entered before acting and asserts on the change, not on absolute values.
 */
using System;
using System.Collections.Generic;
using BS.GameEntityComponent;
using BS.PubStruct.Login.Model;
using BS.PubStruct.Role.Model;
using Context;
using GameNetClient;
using SRFramework.DataCenter;
using Xunit;

namespace GameProcess.Tests
{
    /// <summary>
    /// The shared "Game" collection makes xUnit run these classes one after another, which the
    /// shared singletons and message listeners depend on.
    /// </summary>
    [Collection("Game")]
    public class LoginTests
    {
        /// <summary>
        /// Fetched again on every access, so it reads whatever bundle the context holds at the
        /// moment of the assertion.
        /// </summary>
        private static Bundle Bundle => ApplicationContext.Instance.GetBundle();
        /// <summary>
        /// Returns the client cached under the key; later tests use a null result to show that a
        /// disconnect removed the client from the cache.
        /// </summary>
        private static INDGameClient Cached(string key) => GameClientCacheMgr.GetInstance().GetCacheClient(key);

        [Fact]
        public void UserWithARoleIsLoggedInToThePublicStage()
        {
            // The first HandOff logs in a new user with no role, and CreateRole(null) gives it
            // one, so the second HandOff below with the same id is a returning user who has a
            // role.
            string userId = Fixture.HandOff();
            GameProcessor.Instance.CreateRole(null);
            TestPart stage = Fixture.Part(Const.GamePart_PublicStage);
            int entered = stage.Entered;
            // Listen records only the named messages, in arrival order, so the assertion below
            // also fixes that the MQTT connect comes before the short connection finishes.
            List<string> heard = Fixture.Listen("LearningSpace.Login.ConnectMqttSuccess", "Msg_FinishShortConnect");

            Fixture.HandOff(userId);

            Assert.Equal(entered + 1, stage.Entered);
            Assert.Equal(new[] { "LearningSpace.Login.ConnectMqttSuccess", "Msg_FinishShortConnect" }, heard);
            Assert.Equal("auth-api.example", Bundle.GetValue("UserInfo.UCHost"));
            Assert.IsType<TimeSpan>(Bundle.GetValue("UserInfo.ClientServerTimeSpan"));
            Assert.Equal(userId, SRSingleton<DataCenterServer>.Instance.GetData<IUCUserInfo>("UC_USER_INFO").UserId);
            // The user id is stored as a parsed int, so HandOff must return a numeric string or
            // int.Parse throws here.
            Assert.Equal(int.Parse(userId), Bundle.GetValue("3DLearningSpace_UserID"));
            // The nickname is the fixed prefix followed by the user id, for example id "1001"
            // gives the prefix plus "1001".
            Assert.Equal("玩家" + userId, Bundle.GetValue("3DLearningSpace_UserNickName"));
            long roleId = GameProcessor.Instance.CurrentRoleInfo.roleID;
            Assert.Equal(roleId, SRSingleton<DataCenterServer>.Instance.GetData<IRoleBaseInfo>("ROLE_BASE_INFO").roleID);
            Assert.Equal(roleId, Bundle.GetValue("3DLearningSpace_RoleID"));
            INDGameClient mqtt = Cached("3DLearningSpace_MQTTHttpClient");
            Assert.True(mqtt.IsConnected);
            GameTasks.InitData tasks = GameProcessor.Instance.TasksPlugin.Data;
            // The tasks plugin must be set up with the cached MQTT client, the app and tenant id
            // "3" written at start, and the current role id; comparing one tuple reports the whole
            // set on a mismatch.
            Assert.Equal((mqtt, "3", "3", roleId), (tasks.gameNet, tasks.appId, tasks.tenantId, tasks.roleId));
            LearningSpace.Store.InitData storage = GameProcessor.Instance.StoragePlugin.Data;
            Assert.Equal((mqtt, "3", roleId), (storage.netClient, storage.appId, storage.roleId));
            Assert.IsType<NDFaceAdapter.CharactorCreator>(GameEntityManager.Worker);
        }

        [Fact]
        public void FirstLoginAsksForPersonalSpaceThenCreatesTheRole()
        {
            // The baseline is read before HandOff because this user has no role yet and must land
            // in the personal space part.
            TestPart personal = Fixture.Part(Const.GamePart_PersonalSpace);
            int entered = personal.Entered;
            List<string> heard = Fixture.Listen("Msg_FinishShortConnect");
            string userId = Fixture.HandOff();
            Assert.Equal(entered + 1, personal.Entered);
            Assert.Null(GameProcessor.Instance.CurrentRoleInfo);

            // The sentinel is not null, so the null check below proves the callback ran and
            // reported success.
            string error = "unanswered";
            GameProcessor.Instance.CreateRole("", e => error = e);

            Assert.Null(error);
            Assert.NotNull(GameProcessor.Instance.CurrentRoleInfo);
            // Single covers both the HandOff and the role creation: the short connection finishes
            // only once, after the role exists.
            Assert.Single(heard);
            // Creating with an empty name must have taken the prefix-plus-id name, because
            // checking that name now returns a non-empty error.
            GameProcessor.Instance.DetectName("玩家" + userId, e => error = e);
            Assert.False(string.IsNullOrEmpty(error));
            string taken = null;
            // Creating a role under a taken name must report the same text that DetectName gave.
            GameProcessor.Instance.CreateRole("玩家" + userId, e => taken = e);
            Assert.Equal(error, taken);
            List<string> names = null;
            GameProcessor.Instance.LoadRNames(2, n => names = n);
            Assert.NotEmpty(names);
            GameProcessor.Instance.DetectName(names[0], e => error = e);
            // A free name is reported with an empty string, whereas CreateRole reports success
            // with null.
            Assert.Equal(string.Empty, error);
        }

        [Fact]
        public void LongConnectionConnectsTheGameClientAndBreaks()
        {
            Fixture.HandOff();
            GameProcessor.Instance.CreateRole(null);
            string mainFlow = null;
            // Captures the text of the main-flow message so the test can check which step the long
            // connection announced.
            MessageHelper.MessageHelper.AddListener<string>("Msg_MainFlow", text => mainFlow = text);
            List<string> heard = Fixture.Listen("LearningSpace.Login.ConnectGameSuccess", "3DLearningSpace_LoginPlugin_Login", "LearningSpace.Login.HadSelectRole");

            // The long connection is opened for the public stage scene id. The three messages must
            // arrive in this order, and the home-land client must be connected until
            // BreakLongConnect drops it.
            GameProcessor.Instance.CreateLongConnect(GameProcessor.Instance.PublicStageSceneID);

            Assert.Equal(Const.Msg_ServerConnect, mainFlow);
            Assert.False(string.IsNullOrEmpty(GameProcessor.Instance.LongNetInstanceId));
            Assert.Equal(new[] { "LearningSpace.Login.ConnectGameSuccess", "3DLearningSpace_LoginPlugin_Login", "LearningSpace.Login.HadSelectRole" }, heard);
            INDGameClient game = Cached("3DLearningSpace_HomeLandClient");
            Assert.True(game.IsConnected);
            GameProcessor.Instance.BreakLongConnect();
            Assert.False(game.IsConnected);
        }

        [Fact]
        public void HandOffWithoutTokenShowsThePopupThatAsksForReLogin()
        {
            TestPart relogin = Fixture.Part(Const.GamePart_ReLogin);
            int entered = relogin.Entered;

            // Without a token the user data cannot be fetched, so the error popup must appear, and
            // its retry button must close it and enter the re-login part once.
            Fixture.HandOff(withToken: false);

            Assert.Equal("获取游戏用户数据异常", Fixture.PopupText);
            Fixture.Popup.GetChild("btn_retry").asButton.onClick.Call();
            Assert.Null(Fixture.Popup);
            Assert.Equal(entered + 1, relogin.Entered);
        }

        [Fact]
        public void OfflineCodesShowTheirPopupButNotWhileADisconnectIsHandled()
        {
            Fixture.Start();
            GameServerLoginProcess process = new GameServerLoginProcess();
            // Code 1 and code 3 each show their own text, and the second replaces the first; code
            // 2 shows no popup at all once the window is closed.
            process.OnGameOffline(1);
            Assert.Equal("网络异常", Fixture.PopupText);
            process.OnGameOffline(3);
            Assert.Equal("用户在其他地方登陆", Fixture.PopupText);
            View.WindowManager.Instance.CloseWindow("DlgPopWindow");
            process.OnGameOffline(2);
            Assert.Null(Fixture.Popup);

            // The listener fires while HandleDisconnect is still running, so an offline report
            // made during disconnect handling must not open a popup.
            Action duringDisconnect = () => process.OnGameOffline(1);
            MessageHelper.MessageHelper.AddListener("LearningSpace_SceneManager.StopChangeScene", duringDisconnect);
            process.HandleDisconnect();
            // Removed again so later broadcasts of the same message in other tests do not call
            // OnGameOffline.
            MessageHelper.MessageHelper.RemoveListener("LearningSpace_SceneManager.StopChangeScene", duringDisconnect);
            Assert.Null(Fixture.Popup);
        }

        [Fact]
        public void HandleDisconnectAndBreakNetDropTheClients()
        {
            Fixture.HandOff();
            GameProcessor.Instance.CreateRole(null);
            GameProcessor.Instance.CreateLongConnect(GameProcessor.Instance.PublicStageSceneID);
            INDGameClient game = Cached("3DLearningSpace_HomeLandClient");
            INDGameClient mqtt = Cached("3DLearningSpace_MQTTHttpClient");
            List<string> heard = Fixture.Listen("LearningSpace_SceneManager.StopChangeScene", "3DLearningSpace_LoginPlugin_LoginOut");

            GameProcessor.Instance.HandleDisconnect();

            // HandleDisconnect stops any scene change before logging out, disconnects both clients
            // and removes both from the cache.
            Assert.Equal(new[] { "LearningSpace_SceneManager.StopChangeScene", "3DLearningSpace_LoginPlugin_LoginOut" }, heard);
            Assert.False(game.IsConnected);
            Assert.False(mqtt.IsConnected);
            Assert.Null(Cached("3DLearningSpace_HomeLandClient"));
            Assert.Null(Cached("3DLearningSpace_MQTTHttpClient"));

            Fixture.HandOff();
            GameProcessor.Instance.CreateRole(null);
            // Fetched again because the previous MQTT client left the cache; the new login stores
            // a new instance.
            mqtt = Cached("3DLearningSpace_MQTTHttpClient");
            heard.Clear();
            // A re-login broadcast only logs out and drops the MQTT client; StopChangeScene is not
            // expected this time.
            MessageHelper.MessageHelper.BroadcastMsg("3DLearningSpace_LoginPlugin_ReLogin");
            Assert.Equal(new[] { "3DLearningSpace_LoginPlugin_LoginOut" }, heard);
            Assert.False(mqtt.IsConnected);
            Assert.Null(Cached("3DLearningSpace_MQTTHttpClient"));

            Fixture.HandOff();
            GameProcessor.Instance.CreateRole(null);
            // BreakNet clears the current role as well as the cached MQTT client.
            GameProcessor.Instance.BreakNet();
            Assert.Null(GameProcessor.Instance.CurrentRoleInfo);
            Assert.Null(Cached("3DLearningSpace_MQTTHttpClient"));
        }
    }
}
