/*
 * Checks that ConfigUtil.LoadConfig prefers the copy under the AB root's Configs folder to the
 * StreamingAssets one, and gives null when no file exists.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace GameProcess.Tests
{
    [Collection("Game")]
    public class ConfigTests
    {
        [Fact]
        public void ABConfigWinsOverStreamingAssetsAndAMissingOneIsNull()
        {
            string path = "Test/prefer.config";
            Fixture.Write(Path.Combine(Application.streamingAssetsPath, path), "{\"HttpServer\":\"streaming\"}");
            Fixture.Write(Path.Combine(ConfigUtil.GetParentPath(GamePath.ABRoot), "Configs", path), "{\"HttpServer\":\"ab\",\"HttpPort\":8080}");

            GameServer config = ConfigUtil.LoadConfig<GameServer>(path);

            Assert.Equal("ab", config.HttpServer);
            Assert.Equal(8080, config.HttpPort);
            // MqttServer is in neither file, so this checks the value GameServer keeps for a field
            // the JSON leaves out.
            Assert.Equal("", config.MqttServer);
            Assert.Null(ConfigUtil.LoadConfig<GameServer>("Test/missing.config"));
        }
    }
}
