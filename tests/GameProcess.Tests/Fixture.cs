using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using BS_GameCommon;
using Context;
using NdGui;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameProcess.Tests
{
    [CollectionDefinition("Game")]
    public class GameCollection
    {
    }

    /// <summary>
    /// A part as another module registers it, counting how often it is entered.
    /// </summary>
    public class TestPart : BaseGamePart
    {
        private readonly string _key;
        public int Entered;
        public Action OnQuit;

        public TestPart(string key)
        {
            _key = key;
        }

        public override string Key => _key;

        public override void Enter(object data)
        {
            Entered++;
        }

        public override void Quit(Action finishCb)
        {
            OnQuit?.Invoke();
            finishCb?.Invoke();
        }
    }

    /// <summary>
    /// One GameMain for all tests, started by the engine's frame loop as Unity starts it.
    /// </summary>
    public static class Fixture
    {
        private static bool _started;
        private static int _users;
        private static readonly Dictionary<string, TestPart> _parts = new Dictionary<string, TestPart>();

        public static GComponent Popup => GRoot.inst.GetChild("DlgmessageNewPc") as GComponent;

        public static string PopupText => Popup?.GetChild("tf_tips").asTextField.text;

        public static TestPart Part(string key)
        {
            Start();
            if (!_parts.TryGetValue(key, out TestPart part))
            {
                part = _parts[key] = new TestPart(key);
                GameProcessor.Instance.PartsMgr.RegisterGamePart(part);
            }
            return part;
        }

        /// <summary>
        /// Plays the UC login module's hand-off: a new user (or the given one) in the bundle, then its message.
        /// </summary>
        public static string HandOff(string userId = null, bool withToken = true)
        {
            Part("Test_Idle");
            GameProcessor.Instance.PartsMgr.ChangeGamePart("Test_Idle");
            userId = userId ?? (++_users).ToString();
            Bundle bundle = ApplicationContext.Instance.GetBundle();
            bundle.PutValue("UserInfo.AccessToken", withToken ? "token" + userId : null);
            bundle.PutValue("UserInfo.MacKey", "key" + userId);
            bundle.PutValue("UserInfo.UserId", userId);
            bundle.PutValue("UserInfo.NickName", "玩家" + userId);
            bundle.PutValue("UserInfo.UserName", "user" + userId);
            bundle.PutValue("UserInfo.Gender", "2");
            MessageHelper.MessageHelper.BroadcastMsg("OnUserInfoUpdate.LoginUCFinished");
            return userId;
        }

        /// <summary>
        /// Records the messages with no argument that are broadcast under the given keys.
        /// </summary>
        public static List<string> Listen(params string[] keys)
        {
            List<string> heard = new List<string>();
            foreach (string key in keys)
            {
                MessageHelper.MessageHelper.AddListener(key, () => heard.Add(key));
            }
            return heard;
        }

        public static void Start()
        {
            if (!_started)
            {
                _started = true;
                NdGuiPath.SetDataPath(GamePath.ABRoot + "/ui");
                new GameObject("GameMain").AddComponent<GameMain>();
                EngineLoop.Step();
            }
        }

        /// <summary>
        /// Leaves the module as Unity does, destroying GameMain, then enters it again; the parts are registered again.
        /// </summary>
        public static void Restart()
        {
            Start();
            UnityEngine.Object.Destroy(GameObject.Find("GameMain"));
            new GameObject("GameMain").AddComponent<GameMain>();
            EngineLoop.Step();
            foreach (TestPart part in _parts.Values)
            {
                GameProcessor.Instance.PartsMgr.RegisterGamePart(part);
            }
        }

        public static void RunUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 500 && !done(); frame++)
            {
                EngineLoop.Step();
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        public static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }
}
