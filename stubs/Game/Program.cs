// Stand-in for the game and its loader (BepInEx): loads the plug-in, makes one player and one boombox,
// and turns typed commands into the game's calls.
using System;
using System.Linq;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

// Game time moves only on a wait command, in 0.02 s frames, so audio and coroutines stand still
// between other commands, unlike Unity, whose frames run on their own.
const float FrameSeconds = 0.02f;

new GameObject("BepInEx_Manager").AddComponent<BoomboxMod.BoomboxMod>();
var player = new GameObject("Player").AddComponent<PlayerControllerB>();
var boomboxObject = new GameObject("Boombox");
var boombox = boomboxObject.AddComponent<BoomboxItem>();
boombox.boomboxAudio = boomboxObject.AddComponent<AudioSource>();

string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var held = player.ItemSlots[player.currentItemSlot];
    switch (words.FirstOrDefault())
    {
        case "grab":
            player.ItemSlots[player.currentItemSlot] = boombox;
            boombox.playerHeldBy = player;
            break;
        case "use" when held == null:
            Console.WriteLine("Nothing is held: only a held item is used.");
            break;
        case "use":
            held.ItemActivate(true, true);
            held.ItemActivate(true, false);
            break;
        case "skip":
            InputAction.Press("<Keyboard>/rightArrow");
            break;
        case "drop":
            player.DiscardHeldObject();
            break;
        case "wait" when words.Length == 2 && float.TryParse(words[1], out var seconds):
            for (int frame = 0; frame < Math.Round(seconds / FrameSeconds); frame++)
                Coroutine.RunFrame(FrameSeconds);
            break;
        default:
            Console.WriteLine("Commands: grab, use, skip, drop, wait N (seconds of game time), quit");
            continue;
    }

    var audio = boombox.boomboxAudio;
    var clip = audio.clip;
    var state = audio.isPlaying ? "playing" : clip != null && audio.time > 0f && audio.time < clip.length ? "paused" : "stopped";
    Console.WriteLine($"Boombox: {state}, {clip?.name ?? "no clip"} at {audio.time:0.00} of {clip?.length ?? 0f:0.00} s, held: {boombox.playerHeldBy != null}");
}
