namespace BoomboxMod
{
    using BepInEx;
    using BepInEx.Logging;
    using GameNetcodeStuff;
    using Unity.Netcode;    
    using UnityEngine;
    using UnityEngine.InputSystem;
    using System.IO;
    using System.Reflection;
    using System.Collections;
    using UnityEngine.Networking;
    using HarmonyLib;

    public class BoomboxComponent : MonoBehaviour
    {
        private static BoomboxComponent instance;
        
        private static string[] musicFiles;
        private static int currentTrackIndex = 0;
        private static bool isChangingTrack = false;
        private static Coroutine activeTrackRoutine = null!;

        private static ManualLogSource logger = null!;
        private InputAction nextTrackAction = null!;
        private static string musicDirectory = null!;

        private static AudioClip lastClip = null!;

        private static bool wasSkipped = false;

        public void Initialize(ManualLogSource logSource)
        {
            instance = this;
            logger = logSource;
            logger.LogInfo("BoomboxComponent initialized.");
            
            string directoryPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
            musicDirectory = Path.Combine(directoryPath, "BoomboxMusic");

            if (!Directory.Exists(musicDirectory))
                Directory.CreateDirectory(musicDirectory);

            // Only files matching *.mp3 directly in this folder are listed, not subfolders.
            musicFiles = Directory.GetFiles(musicDirectory, "*.mp3");

            // The right arrow key is bound directly to a standalone action that is enabled here.
            nextTrackAction = new InputAction("NextTrack", binding: "<Keyboard>/rightArrow");
            nextTrackAction.performed += ctx => SkipTrack();
            nextTrackAction.Enable();
            logger.LogInfo("Input action for next track set up.");
        }

        private void SkipTrack()
        {
            var boomboxes = GameObject.FindObjectsOfType<BoomboxItem>();
            if (boomboxes.Length == 0)
            {
                logger.LogWarning("❌ No boombox found in the scene.");
                return;
            }

            var players = GameObject.FindObjectsOfType<PlayerControllerB>();

            foreach (var boombox in boomboxes)
            {
                var grabbable = boombox.GetComponentInParent<GrabbableObject>();
                if (grabbable == null || grabbable.playerHeldBy == null)
                {
                    logger.LogWarning($"⚠ Boombox {boombox.name} is not being held by any player.");
                    continue;
                }

                foreach (var player in players)
                {
                    if (grabbable.playerHeldBy == player)
                    {
                        AudioSource audioSource = boombox.boomboxAudio;
                        if (audioSource == null)
                        {
                            logger.LogError("Boombox has no AudioSource!");
                            // Returns rather than continuing, so other held boomboxes are not
                            // tried once one lacks an AudioSource.
                            return;
                        }

                        // Set before the restart, and only while a track plays, so the waiting PlayTrack,
                        // once its source stops, does not chain a second next track on top of this one.
                        wasSkipped |= audioSource.isPlaying;

                        // Stop any active track playback routine
                        if (activeTrackRoutine != null)
                        {
                            instance.StopCoroutine(activeTrackRoutine);
                            activeTrackRoutine = null;  // Reset the tracked routine
                        }

                        activeTrackRoutine = instance.StartCoroutine(PlayNextTrack(audioSource));  // Play the next track
                        // Only the first held boombox found gets skipped, even when several
                        // players hold one.
                        return;
                    }
                }
            }

            logger.LogWarning("❌ No player is currently holding a boombox. Skipping track is not allowed.");
        }

        private BoomboxItem FindActiveBoombox()
        {
            // Find all boomboxes, but only those with an active AudioSource whose GameObject is active
            var boomboxes = GameObject.FindObjectsOfType<BoomboxItem>();
            
            foreach (var bb in boomboxes)
            {
                // Only return the boombox if the AudioSource is on an active GameObject
                if (bb != null && bb.boomboxAudio != null && bb.boomboxAudio.gameObject.activeInHierarchy)
                {
                    return bb;
                }
            }

            return null!;
        }

        private static IEnumerator PlayNextTrack(AudioSource audioSource)
        {
            // Nothing is played when the folder held no MP3 files at startup; the list is read
            // once in Initialize, so files added later are not seen.
            if (musicFiles.Length == 0 || audioSource == null)
                yield break;

            // Stop current music explicitly
            if (audioSource.isPlaying)
            {
                audioSource.Stop();
            }

            isChangingTrack = true;  // Ensure no overlap
            if (activeTrackRoutine != null)
            {
                instance.StopCoroutine(activeTrackRoutine);
                activeTrackRoutine = null;
            }
            // Wraps around the list: with 3 files and index 2, the next index is (2 + 1) % 3 = 0.
            // The first track played is index 1, not 0, because the index is advanced before
            // loading.
            currentTrackIndex = (currentTrackIndex + 1) % musicFiles.Length;
            yield return PlayTrack(audioSource);
            isChangingTrack = false;
        }

        private static IEnumerator PlayTrack(AudioSource audioSource)
        {
            if (activeTrackRoutine != null)
            {
                // Stop the current track routine to prevent overlap
                instance.StopCoroutine(activeTrackRoutine);
            }

            // UnityWebRequest needs a file URI to read a local path.
            string filePath = "file://" + musicFiles[currentTrackIndex];
            using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(filePath, AudioType.MPEG))
            {
                yield return www.SendWebRequest();
                if (www.result != UnityWebRequest.Result.Success)
                {
                    logger.LogError("Load failed: " + www.error);
                    yield break;
                }

                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                if (clip == null)
                {
                    logger.LogError("Loaded audio clip is null!");
                    yield break;
                }

                audioSource.clip = clip;
                audioSource.Play();
                if (lastClip != null)
                    Destroy(lastClip);
                lastClip = clip;

                BoomboxMod.isPaused = false;
                // Cleared once playback starts, so a later skip or activation does not stop this
                // coroutine while it waits for the track to end.
                activeTrackRoutine = null;  // Reset the tracked routine

                // Wait until the track ends or another clip replaces it; a paused track is waited on
                yield return new WaitWhile(() => audioSource.clip == clip && (audioSource.isPlaying || BoomboxMod.isPaused));

                // Only play next track if paused state was not set by the drop or pause actions, and the clip is still this one
                if (!BoomboxMod.isPaused && !wasSkipped && audioSource.clip == clip)
                {
                    audioSource.Stop(); // Optional: Make sure the track ends before loading next track
                    yield return activeTrackRoutine = instance.StartCoroutine(PlayNextTrack(audioSource));
                }

                // Cleared after each wait, so a skip suppresses only the one automatic advance
                // that follows it.
                wasSkipped = false;
            }
        }

        [HarmonyPatch(typeof(BoomboxItem))]
        private class BoomboxPatch
        {
            [HarmonyPatch("ItemActivate")]
            [HarmonyPrefix]
            private static bool ItemActivatePatch(BoomboxItem __instance, bool used, bool buttonDown)
            {
                // Button release returns true so the game's own handling still runs for it.
                if (!buttonDown)
                    return true; // Only handle button down

                AudioSource audioSource = __instance.boomboxAudio;
                if (audioSource == null)
                {
                    BoomboxComponent.logger.LogError("BoomboxItem has no AudioSource!");
                    return true; // Call base implementation if no audio source
                }

                // Pressing while music plays pauses it; pressing again resumes the same clip only
                // if it was paused, otherwise the next file is loaded.
                if (audioSource.isPlaying)
                {
                    audioSource.Pause();
                    BoomboxMod.isPaused = true;
                }
                else
                {
                    if (audioSource.clip != null && BoomboxMod.isPaused)
                    {
                        audioSource.UnPause();
                        BoomboxMod.isPaused = false;
                    }
                    else
                    {
                        activeTrackRoutine = BoomboxComponent.instance.StartCoroutine(PlayNextTrack(audioSource));
                    }
                }
                // Returning false keeps the game's own boombox music from starting on top of this
                // playback.
                return false; // Skip original ItemActivate
            }
        }

        [HarmonyPatch(typeof(PlayerControllerB), "DiscardHeldObject")]
        private class BoomboxDropPatch
        {
            [HarmonyPrefix]
            private static void Prefix(PlayerControllerB __instance)
            {
                // Reads the slot in the prefix, before the game's discard runs.
                var heldItem = __instance.ItemSlots[__instance.currentItemSlot];
                if (heldItem is BoomboxItem boombox)
                {
                    AudioSource audioSource = boombox.boomboxAudio;
                    // Only acts when nothing is playing, so a boombox dropped while music plays
                    // keeps playing. Stop clears the paused position, and isPaused stays true so
                    // the waiting PlayTrack does not advance.
                    if (audioSource != null && !audioSource.isPlaying)
                    {
                        // When the boombox is dropped and paused, stop the music
                        audioSource.Stop();
                        BoomboxMod.isPaused = true;
                    }
                }
            }
        }
    }

    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class BoomboxMod : BaseUnityPlugin
    {
        private const string ModGUID = "com.yourname.boomboxmod";
        private const string ModName = "Boombox Mod";
        private const string ModVersion = "1.0.3";

        public static ManualLogSource mls = null!;

        public readonly Harmony harmony = new Harmony(ModGUID);

        public static bool isPaused = false;

        private static BoomboxComponent boomboxComponent = null!;
        
        private void Awake()
        {
            mls = Logger;
            mls.LogInfo("Boombox Mod loaded. Patching and initializing.");
            // Patching happens before the component exists; the activate patch relies on
            // BoomboxComponent.instance, which is set only in Initialize below.
            harmony.PatchAll(Assembly.GetExecutingAssembly());

            // Initialize the BoomboxStateManager or any other dependencies
            mls.LogInfo("BoomboxStateManager initialized.");
            BoomboxStateManager.GetPlaybackPosition(null);

            // Create the persistent object
            GameObject managerObject = new GameObject("BoomboxManager");
            // The manager object has to outlive scene loads, because the key binding and all
            // playback coroutines run on this one component.
            DontDestroyOnLoad(managerObject);
            // HideAndDontSave also keeps the object out of the hierarchy view and out of saved
            // scenes.
            managerObject.hideFlags = HideFlags.HideAndDontSave;
            boomboxComponent = managerObject.AddComponent<BoomboxComponent>();
            boomboxComponent.Initialize(mls);
        }
        
        
    }
}
