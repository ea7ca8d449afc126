/*
 * Tests the view layer: switching game parts through GamePartMgr, the scene picker shown by the
 * empty part, the popup window, the loading bar, and ABSceneLoader. Parts and windows are shared
 * across tests, so each test resets hooks and flags it sets and closes the windows it opens. Where
 * a UI step is asynchronous, Fixture.RunUntil or EngineLoop.Step drives frames until the expected
 * state appears.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BS.PubStruct.Common;
using BS.PubStruct.Model.Scence;
using BS_GameCommon.NdGuiURP;
using GameProcess.View;
using NdGui;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace GameProcess.Tests
{
    [Collection("Game")]
    public class ViewTests
    {
        private static GamePartMgr Parts => GameProcessor.Instance.PartsMgr;

        /// <summary>
        /// Returns null when no component with that name is shown, which the tests use to detect a
        /// closed window.
        /// </summary>
        private static GComponent Shown(string component) => GRoot.inst.GetChild(component) as GComponent;

        [Fact]
        public void ChangeGamePartQuitsTheCurrentPartThenEntersTheNewOne()
        {
            TestPart a = Fixture.Part("Test_A");
            TestPart b = Fixture.Part("Test_B");
            Parts.ChangeGamePart("Test_A");
            int entered = b.Entered;
            int enteredAtQuit = -1;
            // Records B's count at the moment A quits, to prove the quit runs before B is entered.
            a.OnQuit = () => enteredAtQuit = b.Entered;
            Parts.ChangeGamePart("Test_B");
            Assert.Equal(entered, enteredAtQuit);
            Assert.Equal(entered + 1, b.Entered);

            // A quit that throws must not stop the switch to A.
            b.OnQuit = () => throw new InvalidOperationException();
            Parts.ChangeGamePart("Test_A");
            // Hooks are cleared because the parts stay registered, and the hook would fire again
            // when later tests switch away.
            b.OnQuit = null;
            Assert.Same(a, Parts.CurrentPart);
            entered = a.Entered;
            // Changing to the current part does not enter it again, and an unknown name leaves the
            // current part in place; the entered count must not change.
            Parts.ChangeGamePart("Test_A");
            Parts.ChangeGamePart("Test_Unknown");
            Assert.Same(a, Parts.CurrentPart);
            Assert.Equal(entered, a.Entered);
            a.OnQuit = null;
        }

        [Fact]
        public void EmptyPartOpensTheScenePickerWhoseButtonsAskForTheirParts()
        {
            Fixture.Start();
            // The empty part is entered again for every button because clicking a button closes
            // the picker.
            Func<string, GButton> button = name =>
            {
                Parts.ChangeGamePart(Const.GamePart_Empty);
                return Shown("DlgSelect").GetChild(name).asButton;
            };
            // Each button name is paired with the part it must enter.
            string[][] cases = { new[] { "n4", Const.GamePart_PublicStage }, new[] { "n5", Const.GamePart_YearData }, new[] { "n6", Const.GamePart_PersonalSpace } };
            foreach (string[] c in cases)
            {
                TestPart part = Fixture.Part(c[1]);
                int entered = part.Entered;
                button(c[0]).onClick.Call();
                Assert.Equal(entered + 1, part.Entered);
                Assert.Null(Shown("DlgSelect"));
            }

            Assert.False(button("n5").visible);
            // Switching away first is needed because changing to the empty part while already in
            // it is ignored, and the picker would not be rebuilt with the new flag.
            Parts.ChangeGamePart("Test_A");
            LoginPlugin.LoginPlugin.IsOrg = true;
            Assert.True(button("n5").visible);
            LoginPlugin.LoginPlugin.IsOrg = false;
        }

        [Fact]
        public void PopupShowsOneOrTwoButtonsAndEachClosesItBeforeItsAction()
        {
            Fixture.Start();
            List<string> ran = new List<string>();
            // The action records whether the popup was already gone when it ran, so "centerTrue"
            // means the popup closes before the action.
            DlgPopWindow.SetAction("单按钮", "重试", () => ran.Add("center" + (Fixture.Popup == null)));
            Assert.Equal("单按钮", Fixture.PopupText);
            Assert.Equal("重试", Fixture.Popup.GetChild("btn_retry").asButton.text);
            // Controller index 1 is the one-button layout and index 0 is the two-button layout.
            Assert.Equal(1, Fixture.Popup.GetController("btn").selectedIndex);
            Fixture.Popup.GetChild("btn_retry").asButton.onClick.Call();

            CommonTipUIData twoButtons = new CommonTipUIData
            {
                ContentStr = "双按钮", LeftBtnStr = "确定", RightBtnStr = "取消",
                LeftBtnCb = () => ran.Add("left" + (Fixture.Popup == null)), RightBtnCb = () => ran.Add("right"),
            };
            MessageHelper.MessageHelper.BroadcastMsg("BS.PubStruct.Common.ShowCommonTipUI", twoButtons);
            Assert.Equal(0, Fixture.Popup.GetController("btn").selectedIndex);
            Assert.Equal("取消", Fixture.Popup.GetChild("btn_cancel").asButton.text);
            // Confirm runs the left callback and cancel runs the right one.
            Fixture.Popup.GetChild("btn_confirm").asButton.onClick.Call();
            MessageHelper.MessageHelper.BroadcastMsg("BS.PubStruct.Common.ShowCommonTipUI", twoButtons);
            Fixture.Popup.GetChild("btn_cancel").asButton.onClick.Call();
            // A tip with only a left label falls back to the one-button layout, with that label on
            // the retry button.
            MessageHelper.MessageHelper.BroadcastMsg("BS.PubStruct.Common.ShowCommonTipUI", new CommonTipUIData { ContentStr = "提示", LeftBtnStr = "好" });
            Assert.Equal(1, Fixture.Popup.GetController("btn").selectedIndex);
            Assert.Equal("好", Fixture.Popup.GetChild("btn_retry").asButton.text);
            // Closed through the window manager, so none of its actions run and the list holds
            // just three entries.
            WindowManager.Instance.CloseWindow("DlgPopWindow");

            Assert.Equal(new[] { "centerTrue", "leftTrue", "right" }, ran);
        }

        [Fact]
        public void LoadingBarClampsItsTargetAndMovesEachFrame()
        {
            Fixture.Start();
            DlgCommonSceneLoadingWindow window = WindowManager.Instance.ShowWindow(DlgCommonSceneLoadingWindow.Name) as DlgCommonSceneLoadingWindow;
            GProgressBar bar = Shown("DlgPsLoading").GetChild("pgb_top").asProgress;

            // Values are clamped to 0 to 100: -5 shows 0, and one frame toward the target of 500
            // (clamped to 100) moves the bar to 2.
            window.SetProgress(-5f, 500f, true);
            Assert.Equal(0, bar.value);
            EngineLoop.Step();
            Assert.Equal(2, bar.value);
            // The move stops at the target: from 10 toward 11, one frame ends at 11.
            window.SetProgress(10f, 11f, true);
            EngineLoop.Step();
            Assert.Equal(11, bar.value);
            // A start of 150 is clamped and shown as 100 at once.
            window.SetProgress(150f, 500f, true);
            Assert.Equal(100, bar.value);
            // With the last argument false, the bar stays at 30 after a frame instead of moving
            // toward 99.
            window.SetProgress(30f, 99f, false);
            EngineLoop.Step();
            Assert.Equal(30, bar.value);
            WindowManager.Instance.CloseWindow(DlgCommonSceneLoadingWindow.Name);
            Assert.Null(Shown("DlgPsLoading"));
        }

        private class TestLoader : ABSceneLoader
        {
            /// <summary>
            /// Set only by the error hook, so the tests can wait until it is not null.
            /// </summary>
            public string Error;

            protected override void OnLoadSceneError(string errorTip)
            {
                Error = errorTip;
            }
        }

        [Fact]
        public void ABSceneLoaderLoadsTheBundlesFirstSceneBehindTheLoadingWindow()
        {
            Fixture.Start();
            GameObject cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
            Camera camera = cameraObject.AddComponent<Camera>();
            // The bundle file lists scene paths one per line, and the loader must open the first
            // one.
            Fixture.Write(Path.Combine(GamePath.ABRoot, "Test/stage.ab"), "Assets/Scenes/Stage.unity\nAssets/Scenes/Other.unity\n");
            Fixture.Write(Path.Combine(GamePath.ABRoot, "Test/empty.ab"), "");
            List<string> heard = new List<string>();
            foreach (string key in new[] { "LearningSpace_SceneManager.BeginChangeScene", "LearningSpace_SceneManager.SceneLoadSucceed" })
            {
                MessageHelper.MessageHelper.AddListener<ChangeSceneData>(key, d => heard.Add(key + d.ChangeSceneType));
            }

            new TestLoader().LoadScene("Test/stage.ab");
            // The loading scene is active, with the bar at 0, until frames are run.
            Assert.Equal("YearEndSummaryApp/Scenes/PublicStageLoading", SceneManager.GetActiveScene().name);
            Assert.Equal(0, Shown("DlgPsLoading").GetChild("pgb_top").asProgress.value);
            Fixture.RunUntil(() => Shown("DlgPsLoading") == null);

            Assert.Equal("Assets/Scenes/Stage.unity", SceneManager.GetActiveScene().name);
            // Both messages must carry the PUBLIC_AREA change type.
            Assert.Equal(new[] { "LearningSpace_SceneManager.BeginChangeScenePUBLIC_AREA", "LearningSpace_SceneManager.SceneLoadSucceedPUBLIC_AREA" }, heard);
            // The camera tagged MainCamera becomes the base camera after the load.
            Assert.Same(camera, URPUtil.BaseCamera);
            UnityEngine.Object.Destroy(cameraObject);

            RuntimePlatform platform = Application.platform;
            Application.platform = RuntimePlatform.Android;
            Fixture.Write(Path.Combine(GamePath.ABRoot, "Test/android.ab"), "Assets/Scenes/Android.unity\n");
            // The finally block restores the platform even if the load fails, so later tests do
            // not run as Android.
            try
            {
                new TestLoader().LoadScene("Test/android.ab");
                Fixture.RunUntil(() => Shown("DlgPsLoading") == null);
            }
            finally
            {
                Application.platform = platform;
            }
            Assert.Equal("Assets/Scenes/Android.unity", SceneManager.GetActiveScene().name);

            heard.Clear();
            TestLoader missing = new TestLoader();
            missing.LoadScene("Test/missing.ab");
            Fixture.RunUntil(() => missing.Error != null);
            // A missing bundle reports its error and broadcasts neither scene message.
            Assert.Equal("场景资源缺失", missing.Error);
            Assert.Empty(heard);
            TestLoader empty = new TestLoader();
            empty.LoadScene("Test/empty.ab");
            Fixture.RunUntil(() => empty.Error != null);
            // A bundle that lists no scene gives a different error.
            Assert.Equal("场景加载失败！", empty.Error);
            // The loading window is closed here so it does not carry into later tests.
            WindowManager.Instance.CloseWindow(DlgCommonSceneLoadingWindow.Name);
        }
    }
}
