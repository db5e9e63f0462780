// The fixture every test class derives from: a fresh engine on its own save folder, Global registered, the
// store owned (a test that wants "not owned" sets SteamStandIn.Owned = false before the boot).
using System;
using System.IO;
using System.Linq;
using Example;
using Steamworks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class GameTest : IDisposable
    {
        /// <summary>The save folder (Application.persistentDataPath).</summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        protected GameTest() => Reboot();

        /// <summary>A new boot on the same save folder: everything else starts over.</summary>
        protected void Reboot()
        {
            Host.Reset(Folder);
            Host.RegisterGlobal();
            SteamStandIn.Owned = true;
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }

        protected static void Frames(int n, params string[] held) => EngineHost.RunFrames(n, held);

        /// <summary>Holds the keys for one frame, then releases them for one frame.</summary>
        protected static void Press(params string[] keys)
        {
            EngineHost.RunFrame(keys);
            EngineHost.RunFrame();
        }

        protected static void Until(Func<bool> done, int maxFrames = 600, params string[] held)
        {
            if (!EngineHost.RunUntil(done, maxFrames, held))
                Assert.Fail($"Not done after {maxFrames} frames. Last log lines:\n" + string.Join("\n", EngineHost.Logs.TakeLast(8)));
        }

        /// <summary>The clip that AudioManager's BGM source plays ("" when it plays none).</summary>
        protected static string PlayingBgm()
        {
            var bgm = AudioManager.gi().transform.Find("Bgm")?.GetComponent<AudioSource>();
            return bgm != null && bgm.isPlaying ? bgm.clip.name : "";
        }

        protected static void AssertNoErrors()
        {
            var bad = EngineHost.Logs.Where(l => l.StartsWith("Error:") || l.StartsWith("Exception:")).ToList();
            Assert.True(bad.Count == 0, string.Join("\n", bad));
        }
    }
}
