/*
 * Checks that Fixture.Start leaves the app and tenant id "3", the render pipeline matching the
 * graphics level, and the outside-network flag in place. It also checks that the empty part opens
 * the scene picker, and that a returning user's login still finishes the short connection after
 * Fixture.Restart.
 */
using System.Collections.Generic;
using BS.PubStruct.App.Model;
using Context;
using NdGui;
using SRFramework.DataCenter;
using UnityEngine.Rendering;
using Xunit;

namespace GameProcess.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void GameMainStartRunsInit()
        {
            Fixture.Start();

            Assert.Equal("3", SRSingleton<DataCenterServer>.Instance.GetData<IAppInfo>("APP_INFO").appID);
            Assert.Equal("3", ApplicationContext.Instance.GetBundle().GetValue("3DLearningSpace_TenantId"));
            Assert.Equal("3", ApplicationContext.Instance.GetBundle().GetValue("LS_AppID_KEY"));
            // The pipeline asset is named after the level, so its name equals the level's text.
            Assert.Equal(GraphicSetting.Level.ToString(), GraphicsSettings.renderPipelineAsset.name);
            Assert.False(NetEnvCheck.IsInnerNet);

            GameProcessor.Instance.PartsMgr.ChangeGamePart(Const.GamePart_Empty);

            Assert.NotNull(GRoot.inst.GetChild("DlgSelect"));

            string userId = Fixture.HandOff();
            GameProcessor.Instance.CreateRole(null);
            // The user and role are created before the restart, so the HandOff that follows acts
            // as a returning login.
            Fixture.Restart();
            List<string> heard = Fixture.Listen("Msg_FinishShortConnect");
            Fixture.HandOff(userId);
            Assert.Equal(new[] { "Msg_FinishShortConnect" }, heard);
            // Breaking the net leaves no role or cached client for the next test.
            GameProcessor.Instance.BreakNet();
        }
    }
}
