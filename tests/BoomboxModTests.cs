using System;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BoomboxMod.Tests
{
    // The plug-in is loaded once, as the stand-in game loads it, after its MP3 files are made.
    public class BoomboxModTests
    {
        /// <summary>
        /// The folder sits beside the plug-in's assembly; the tests expect the plug-in to read its
        /// MP3 files from here.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetDirectoryName(typeof(BoomboxMod).Assembly.Location)!, "BoomboxMusic");
        private static readonly StringWriter Log = new StringWriter();
        /// <summary>
        /// Only the lines written while the plug-in loaded, read before any World clears the log.
        /// </summary>
        private static readonly string LoadLog;
        /// <summary>
        /// Kept in directory order, not sorted; After uses this same order, so no test assumes that
        /// a plays first.
        /// </summary>
        private static readonly string[] Files;

        static BoomboxModTests()
        {
            // Deleting first drops files left by an earlier run, so the folder holds exactly these
            // three.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
            Directory.CreateDirectory(Folder);
            // At 36 ms a frame, a and c last about 1 s and b about 2 s.
            foreach (var (name, frames) in new[] { ("a", 28), ("b", 56), ("c", 28) })
                File.WriteAllBytes(Path.Combine(Folder, name + ".mp3"), Mp3(frames));
            Files = Directory.GetFiles(Folder, "*.mp3");
            // Redirected before loading, so the load messages land in LoadLog.
            Console.SetOut(Log);
            new GameObject("BepInEx_Manager").AddComponent<BoomboxMod>();
            LoadLog = Log.ToString();
        }

        private static string Logged => Log.ToString();

        // MPEG-1 Layer III frames, 32 kbit/s, 32 kHz, mono, zeroed: 36 ms of silence each.
        private static byte[] Mp3(int frames)
        {
            // 144 bytes is one frame at the bitrate and rate named above (144 × 32000 / 32000), so
            // frame i starts at i × 144 and only its 4-byte header is set.
            var data = new byte[frames * 144];
            for (int i = 0; i < data.Length; i += 144)
                new byte[] { 0xFF, 0xFB, 0x18, 0xC0 }.CopyTo(data, i);
            return data;
        }

        // The file after the given one in the list that the plug-in read.
        private static string After(string name)
        {
            var names = Files.Select(Path.GetFileNameWithoutExtension).ToList();
            // Wraps past the end: with three files, the one after index 2 is index (2 + 1) % 3 =
            // 0.
            return names[(names.IndexOf(name) + 1) % names.Count];
        }

        private static void Frames(float seconds)
        {
            // Rounded to whole frames: 0.1 s gives 5 frames, 2 s gives 100.
            for (int frame = 0; frame < Math.Round(seconds / 0.02f); frame++)
                Coroutine.RunFrame(0.02f);
        }

        private static void Skip() => InputAction.Press("<Keyboard>/rightArrow");

        // A player and a boombox for one test, with the log emptied; at the end its track is paused and its clip taken, so
        // that its PlayTrack ends without an advance, and the boombox leaves the scene.
        private sealed class World : IDisposable
        {
            public readonly PlayerControllerB Player = new GameObject("Player").AddComponent<PlayerControllerB>();
            public readonly BoomboxItem Boombox = new GameObject("Boombox").AddComponent<BoomboxItem>();

            /// <summary>
            /// The source is attached before the boombox is held and before the optional press, so
            /// a playing World starts its track on a real source.
            /// </summary>
            public World(bool held = true, bool withAudio = true, bool playing = false)
            {
                if (withAudio)
                    Boombox.boomboxAudio = Boombox.gameObject.AddComponent<AudioSource>();
                if (held)
                {
                    Player.ItemSlots[Player.currentItemSlot] = Boombox;
                    Boombox.playerHeldBy = Player;
                }
                if (playing)
                    Use();
                // Cleared last, so lines from setting up, such as the first press, are not seen by
                // the test's asserts.
                Log.GetStringBuilder().Clear();
            }

            public AudioSource Audio => Boombox.boomboxAudio;

            // A press of the use button, then five frames.
            public void Use()
            {
                Boombox.ItemActivate(true, true);
                // The frames let a load finish: the request's operation is done at once, but the
                // coroutine waiting on it resumes only on a later frame.
                Frames(0.1f);
            }

            public void Dispose()
            {
                if (Audio != null)
                {
                    // A press on a playing track pauses it; a paused or stopped one is left as it
                    // is.
                    if (Audio.isPlaying)
                        Use();
                    Audio.clip = null;
                }
                // One frame now, so the waiting coroutine resumes inside this test rather than
                // during the next test's frames.
                Frames(0.02f);
                // FindObjectsOfType skips inactive objects, so later skips no longer find this
                // boombox; the first warning in SkipWarnsWithoutAHeldBoomboxThatHasAnAudioSource
                // depends on this.
                Boombox.gameObject.SetActive(false);
            }
        }

        [Fact]
        public void LoadingLogsEachStepAndMakesTheManager()
        {
            // Split on the platform newline with empty entries dropped, so the trailing newline
            // adds no line.
            Assert.Equal(new[]
            {
                "[Info   :Boombox Mod] Boombox Mod loaded. Patching and initializing.",
                "[Info   :Boombox Mod] BoomboxStateManager initialized.",
                "[Info   :Boombox Mod] BoomboxComponent initialized.",
                "[Info   :Boombox Mod] Input action for next track set up."
            }, LoadLog.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            // Single also checks that only one manager exists; the component takes its object's
            // name in AddComponent.
            var manager = UnityEngine.Object.FindObjectsOfType<BoomboxComponent>().Single();
            Assert.Equal("BoomboxManager", manager.name);
        }

        [Fact]
        public void PressPlaysAFileAndOnlyAReleaseReachesTheGame()
        {
            using var world = new World();
            world.Use();
            Assert.True(world.Audio.isPlaying);
            // A press is handled by the plug-in alone: the game's own ItemActivate has not run.
            Assert.DoesNotContain("own ItemActivate", Logged);
            world.Boombox.ItemActivate(true, false);
            Assert.Contains("[game] Boombox: own ItemActivate(used: True, buttonDown: False)", Logged);
        }

        [Fact]
        public void PressPausesAndTheNextResumesTheSameClip()
        {
            using var world = new World(playing: true);
            var clip = world.Audio.clip;
            world.Use();
            // Read after the pause and compared after 2 s of frames: a paused position does not
            // move with the clock.
            var position = world.Audio.time;
            Frames(2f);
            Assert.False(world.Audio.isPlaying);
            Assert.Equal(position, world.Audio.time);
            world.Use();
            Assert.True(world.Audio.isPlaying);
            // The same instance, so resuming does not load the file again.
            Assert.Same(clip, world.Audio.clip);
        }

        // A track paused and resumed still ends by itself.
        [Fact]
        public void TrackThatEndsIsFollowedByTheNextFile()
        {
            using var world = new World(playing: true);
            var first = world.Audio.clip.name;
            world.Use();
            world.Use();
            // The length is read before the frames start, so this waits the first clip's whole
            // length, more than what is left of it.
            Frames(world.Audio.clip.length);
            Assert.True(world.Audio.isPlaying);
            Assert.Equal(After(first), world.Audio.clip.name);
        }

        // A skip from silence, from a pause or while a track plays plays the next file, which keeps its advance.
        [Fact]
        public void SkipPlaysTheNextFileInPlaceOfTheAdvanceOfTheTrackItCut()
        {
            using var world = new World();
            // From silence there is no clip yet, so the skip itself starts the first file, loaded
            // during the five frames.
            Skip();
            Frames(0.1f);
            var name = world.Audio.clip.name;
            Frames(world.Audio.clip.length);
            // After(name) is evaluated before the assignment, so it gets the old name; name then
            // holds the clip now playing.
            Assert.Equal(After(name), name = world.Audio.clip.name);
            world.Use();
            // A skip from a pause.
            Skip();
            Frames(0.1f);
            Assert.Equal(After(name), name = world.Audio.clip.name);
            // A skip while a track plays.
            Skip();
            Frames(0.1f);
            Assert.Equal(After(name), name = world.Audio.clip.name);
            // The file that the skip started still advances when it ends.
            Frames(world.Audio.clip.length);
            Assert.Equal(After(name), world.Audio.clip.name);
        }

        [Fact]
        public void SkipWarnsWithoutAHeldBoomboxThatHasAnAudioSource()
        {
            // With every earlier World's boombox inactive, none is found.
            Skip();
            Assert.Contains("No boombox found in the scene.", Logged);
            using (new World(held: false))
            {
                Skip();
                Assert.Contains("Boombox Boombox is not being held by any player.", Logged);
                Assert.Contains("No player is currently holding a boombox.", Logged);
            }
            using (new World(withAudio: false))
            {
                Skip();
                Assert.Contains("[Error  :Boombox Mod] Boombox has no AudioSource!", Logged);
            }
        }

        [Fact]
        public void UseLogsWhatCannotBePlayed()
        {
            using (var world = new World(withAudio: false))
            {
                world.Use();
                Assert.Contains("BoomboxItem has no AudioSource!", Logged);
                // Without a source, the press is passed on to the game as well.
                Assert.Contains("own ItemActivate(used: True, buttonDown: True)", Logged);
            }
            // Three presses load the three listed files, whichever comes first.
            var kept = Files.Select(File.ReadAllBytes).ToArray();
            // The two missing files make the request fail; the third reads but does not decode, so
            // its clip is null.
            File.Delete(Files[0]);
            File.Delete(Files[1]);
            File.WriteAllText(Files[2], "not MP3");
            try
            {
                using var world = new World();
                world.Use();
                world.Use();
                world.Use();
                Assert.Contains("Load failed: ", Logged);
                Assert.Contains("Loaded audio clip is null!", Logged);
                Assert.False(world.Audio.isPlaying);
            }
            finally
            {
                // Put back by index, so the paths in Files and their order stay valid for later
                // tests.
                for (int i = 0; i < kept.Length; i++)
                    File.WriteAllBytes(Files[i], kept[i]);
            }
        }

        [Fact]
        public void DropStopsAPausedBoomboxAndLeavesAPlayingOnePlaying()
        {
            using (var world = new World(playing: true))
            {
                world.Use();
                world.Player.DiscardHeldObject();
                // Dropping while paused resets the position to 0, and the following 3 s show that
                // it does not start again.
                Assert.Equal(0f, world.Audio.time);
                Frames(3f);
                Assert.False(world.Audio.isPlaying);
            }
            using (var world = new World(playing: true))
            {
                world.Player.DiscardHeldObject();
                // A playing boombox keeps playing when dropped.
                Assert.True(world.Audio.isPlaying);
            }
        }

        [Fact]
        public void PlaybackPositionsAreKeptOnePerBoombox()
        {
            var first = new BoomboxItem();
            BoomboxStateManager.SavePlaybackPosition(first, 1.5f);
            // A second save for the same boombox replaces the first.
            BoomboxStateManager.SavePlaybackPosition(first, 2.5f);
            // Saving for null does not throw, and null still reads 0 afterwards.
            BoomboxStateManager.SavePlaybackPosition(null, 3f);
            Assert.Equal(2.5f, BoomboxStateManager.GetPlaybackPosition(first));
            // A boombox that was never saved reads 0.
            Assert.Equal(0f, BoomboxStateManager.GetPlaybackPosition(new BoomboxItem()));
            Assert.Equal(0f, BoomboxStateManager.GetPlaybackPosition(null));
        }
    }
}
