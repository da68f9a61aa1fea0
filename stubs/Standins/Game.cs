// Stand-in for the game's classes that the plug-in patches and reads; the patched methods are not
// inlined, so that Harmony's patches run.
using System;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;

        // Empties the current slot, and the dropped item is no longer held.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DiscardHeldObject()
        {
            var item = ItemSlots[currentItemSlot];
            if (item == null)
                return;
            item.playerHeldBy = null;
            ItemSlots[currentItemSlot] = null;
        }
    }
}

public class GrabbableObject : NetworkBehaviour
{
    public PlayerControllerB playerHeldBy;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void ItemActivate(bool used, bool buttonDown = true)
    {
    }
}

public class BoomboxItem : GrabbableObject
{
    public AudioSource boomboxAudio;

    // Stands for the game's own boombox music: it only says that it ran.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void ItemActivate(bool used, bool buttonDown = true)
    {
        Console.WriteLine($"[game] {name}: own ItemActivate(used: {used}, buttonDown: {buttonDown})");
    }
}
