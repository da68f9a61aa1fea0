using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoomboxMod.Tests
{
    // The plug-in's patches, statics and MP3 list are process-wide: it is loaded once for the run, as the
    // stand-in game loads it, after its MP3 files are made.
    public class BoomboxModTests
    {
        private static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(BoomboxMod).Assembly.Location)!, "BoomboxMusic");
        private static readonly StringWriter Log = new StringWriter();
        private static readonly string LoadLog;

        static BoomboxModTests()
        {
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            File.WriteAllBytes(Path.Combine(Folder, "a.mp3"), Mp3(28));
            File.WriteAllBytes(Path.Combine(Folder, "b.mp3"), Mp3(56));
            File.WriteAllBytes(Path.Combine(Folder, "c.mp3"), Mp3(28));
            Console.SetOut(Log);
            new GameObject("BepInEx_Manager").AddComponent<BoomboxMod>();
            LoadLog = Log.ToString();
        }

        // MPEG-1 Layer III frames at 32 kbit/s, 32 kHz, mono, with zeroed data: 144 bytes and 36 ms of silence each.
        private static byte[] Mp3(int frames)
        {
            var data = new byte[frames * 144];
            for (int i = 0; i < data.Length; i += 144)
                new byte[] { 0xFF, 0xFB, 0x18, 0xC0 }.CopyTo(data, i);
            return data;
        }

        [Fact]
        public void LoadingLogsEachStepPatchesAndMakesTheManager()
        {
            Assert.Equal(new[]
            {
                "[Info   :Boombox Mod] Boombox Mod loaded. Patching and initializing.",
                "[Info   :Boombox Mod] BoomboxStateManager initialized.",
                "[Info   :Boombox Mod] BoomboxComponent initialized.",
                "[Info   :Boombox Mod] Input action for next track set up."
            }, LoadLog.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            var manager = UnityEngine.Object.FindObjectsOfType<BoomboxComponent>().Single();
            Assert.Equal("BoomboxManager", manager.name);
            Assert.Equal(HideFlags.HideAndDontSave, manager.gameObject.hideFlags);
            Assert.True(Directory.Exists(Folder));
            Assert.Contains(typeof(BoomboxItem).GetMethod("ItemActivate"), Harmony.GetAllPatchedMethods());
            Assert.Contains(typeof(PlayerControllerB).GetMethod("DiscardHeldObject"), Harmony.GetAllPatchedMethods());
        }
    }
}
