/*
 * Covers the helpers: graphics levels and how they are saved and picked on the next start, button
 * click sounds, MAC authorization added to opened URLs, and the intranet probe. The graphics tests
 * build scene objects by path and check them with GameObject.Find. They reset PlayerPrefs and the
 * GPU tier at the end because the static state carries over to other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection.Emit;
using System.Text;
using Nd.PerformanceTool;
using NdGui;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

namespace GameProcess.Tests
{
    [Collection("Game")]
    public class UtilTests
    {
        /// <summary>
        /// Creates a named child, so the path strings below can find the object under its parent.
        /// </summary>
        private static GameObject Child(GameObject parent, string name) => new GameObject(name) { parent = parent };

        /// <summary>
        /// Runs GraphicSetting's static constructor again, as the next start of the program does.
        /// </summary>
        private static void Restart()
        {
            // Static constructors are private, so the dynamic method is owned by GraphicSetting
            // and skips visibility checks to emit a direct call to the type initializer.
            DynamicMethod restart = new DynamicMethod("Restart", null, null, typeof(GraphicSetting), true);
            ILGenerator il = restart.GetILGenerator();
            il.Emit(OpCodes.Call, typeof(GraphicSetting).TypeInitializer);
            il.Emit(OpCodes.Ret);
            restart.Invoke(null, null);
        }

        [Fact]
        public void ChangeLevelSavesAndAppliesTheLevelToSettingsAndScene()
        {
            Fixture.Start();
            GameObject[] roots = { new GameObject("水面分级"), new GameObject("Reflections"), new GameObject("SceneRoot"), new GameObject("3D舞台") };
            Child(roots[0], "StylizedWater2_高级");
            Child(roots[1], "Mirror Plane");
            GameObject lights = Child(roots[2], "氛围灯片");
            GameObject inactive = Child(lights, "灯2");
            inactive.SetActive(false);
            // One light sits under an inactive object, and it must be toggled like the active one.
            Light[] lightList = { Child(lights, "灯1").AddComponent<Light>(), inactive.AddComponent<Light>() };
            Child(Child(roots[3], "场景舞台"), "烟花");
            List<string> ran = new List<string>();
            // Registers one callback per level; the checks below expect the callback for the new
            // level to run last and exactly one to run per change.
            GraphicSetting.AddSpecialSetting(() => ran.Add("Low"), () => ran.Add("Medium"), () => ran.Add("High"));
            string[] paths = { "水面分级/StylizedWater2_高级", "Reflections/Mirror Plane", "3D舞台/场景舞台/烟花" };
            // For each level: the target frame rate, then the presence of water, mirror and
            // fireworks, then the state of the lights. Low is 30 fps with all off, Medium is 30
            // with only the mirror off, and High is 60 with all on.
            var expected = new Dictionary<GraphicLevel, (int, bool[])>
            {
                [GraphicLevel.Low] = (30, new[] { false, false, false, false }),
                [GraphicLevel.Medium] = (30, new[] { true, false, true, true }),
                [GraphicLevel.High] = (60, new[] { true, true, true, true }),
            };

            foreach (var level in expected)
            {
                GraphicSetting.ChangeLevel(level.Key);

                // The level is saved as its int value under this key, which the next-start test
                // reads back.
                Assert.Equal((int)level.Key, PlayerPrefs.GetInt("GraphicSetting_Level"));
                Assert.Equal(level.Key.ToString(), GraphicsSettings.renderPipelineAsset.name);
                Assert.Equal(level.Value.Item1, Application.targetFrameRate);
                bool[] on = level.Value.Item2;
                // The first three flags are compared with whether each path is found after the
                // change.
                Assert.Equal(on[..3], Array.ConvertAll(paths, p => GameObject.Find(p) != null));
                Assert.All(lightList, l => Assert.Equal(on[3], l.enabled));
                Assert.Equal(level.Key.ToString(), ran[^1]);
            }
            Assert.Equal(3, ran.Count);
            // The roots are destroyed so their paths are not found by later tests.
            Array.ForEach(roots, UnityEngine.Object.Destroy);
        }

        [Fact]
        public void NextStartReadsTheSavedLevelElseTheGpuRecommendation()
        {
            // A saved Medium wins over GPU tier 3 on the next start.
            GraphicSetting.ChangeLevel(GraphicLevel.Medium);
            PerformanceTool.GPUQualityLevel = 3;
            Restart();
            Assert.Equal(GraphicLevel.Medium, GraphicSetting.Level);

            // With 7 saved, the loop shows the level follows the GPU tier: 1 gives Low, 2 gives
            // Medium and 3 gives High.
            PlayerPrefs.SetInt("GraphicSetting_Level", 7);
            foreach (var tier in new[] { (1, GraphicLevel.Low), (2, GraphicLevel.Medium), (3, GraphicLevel.High) })
            {
                PerformanceTool.GPUQualityLevel = tier.Item1;
                Restart();
                Assert.Equal(tier.Item2, GraphicSetting.Level);
            }
            // Resets the tier and the saved level so later starts do not inherit them.
            PerformanceTool.GPUQualityLevel = 0;
            GraphicSetting.ChangeLevel(GraphicLevel.Low);
        }

        [Fact]
        public void ButtonSoundIsLoadedOncePerPathAndKept()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Test/click.wav");
            Fixture.Write(file, "RIFF");
            GButton first = new GButton();
            GButton second = new GButton();

            UIAudioUtil.Instance.BindButtonClickSound(first, "Test/click");
            // The file is deleted before the second bind, so the same clip object proves the first
            // load was cached by path.
            File.Delete(file);
            UIAudioUtil.Instance.BindButtonClickSound(second, "Test/click");

            Assert.NotNull(first.sound.nativeClip);
            Assert.Same(first.sound.nativeClip, second.sound.nativeClip);
        }

        /// <summary>
        /// Checks the URL prefix, then base64-decodes the rest as UTF-8 to get the header text.
        /// </summary>
        private static string Authorization(string url, string prefix)
        {
            Assert.StartsWith(prefix, url);
            return Encoding.UTF8.GetString(Convert.FromBase64String(url.Substring(prefix.Length)));
        }

        [Fact]
        public void LotteryAndVideoUrlsCarryTheUsersMacAuthorization()
        {
            string userId = Fixture.HandOff();
            // The header must name the token for this user, with any nonce and mac, request_uri
            // "/" and the lottery host.
            string pattern = "^Authorization: MAC id=\"token" + userId + "\",nonce=\"[^\"]+\",mac=\"[^\"]+\",request_uri=\"/\",host=\"lottery.example\"$";

            MessageHelper.MessageHelper.BroadcastMsg("BS.PubStruct.Common.OpenLotteryUrl", "https://lottery.example/draw?t=");
            Assert.Matches(pattern, Authorization(Application.lastOpenedURL, "https://lottery.example/draw?t="));
            UrlUtil.GoPlayVideoGame("https://video.example/play?id=1");
            // The video URL gets "&uckey=" and then the encoded header appended.
            Assert.Matches(pattern, Authorization(Application.lastOpenedURL, "https://video.example/play?id=1&uckey="));
            UrlUtil.GoLotteryAction("cmp://lottery");
            // A URL with this scheme is opened unchanged, without a header.
            Assert.Equal("cmp://lottery", Application.lastOpenedURL);
        }

        [Fact]
        public void IntranetProbeStoresItsAnswerBeforeTheCallbackAndAnErrorMeansOutside()
        {
            Fixture.Start();
            bool? answer = null;
            bool stored = false;

            NetEnvCheck.CheckIsInner(result =>
            {
                answer = result;
                // Checks that IsInnerNet already holds the result when the callback runs.
                stored = NetEnvCheck.IsInnerNet == result;
            });
            Fixture.RunUntil(() => answer != null);

            // Here the probe ends without an inner answer, which, as the test name states, counts
            // as outside.
            Assert.False(answer);
            Assert.True(stored);
        }
    }
}
