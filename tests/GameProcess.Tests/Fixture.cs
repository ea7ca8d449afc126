using System;
using System.IO;
using System.Threading;
using BS_GameCommon;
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
    /// One GameMain for all tests, started by the engine's frame loop as Unity starts it.
    /// </summary>
    public static class Fixture
    {
        private static bool _started;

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

        public static void RunUntil(Func<bool> done)
        {
            for (int frame = 0; frame < 300 && !done(); frame++)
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
