using System.Collections.Generic;
using BoomboxMod;
using UnityEngine;

public static class BoomboxStateManager
{
    private static Dictionary<BoomboxItem, float> playbackPositions = new Dictionary<BoomboxItem, float>();

    /// <summary>
    /// Stores one position per boombox, overwriting any earlier value; a null boombox is ignored.
    /// </summary>
    public static void SavePlaybackPosition(BoomboxItem boombox, float position)
    {
        if (boombox == null) return;

        if (playbackPositions.ContainsKey(boombox))
        {
            playbackPositions[boombox] = position;
        }
        else
        {
            playbackPositions.Add(boombox, position);
        }
    }

    /// <summary>
    /// Returns 0 for a null boombox or one never saved, so a caller cannot tell "never saved" from
    /// "saved at zero".
    /// </summary>
    public static float GetPlaybackPosition(BoomboxItem boombox)
    {
        if (boombox == null) return 0f;

        return playbackPositions.TryGetValue(boombox, out float position) ? position : 0f;
    }
}
