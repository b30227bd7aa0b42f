// Stand-in for ClockStone Audio Toolkit's AudioController (global namespace), plain: it plays nothing, it keeps the
// sounds started by audio ID until they are stopped. A sound started without a stop (a one-shot) stays listed as
// playing, since the stand-in knows no clip lengths.
using System.Collections.Generic;
using UnityEngine;

public static class AudioController {
    static readonly List<AudioObject> playing = new List<AudioObject>();

    public static AudioObject Play(string audioID) {
        return Start(new AudioObject(audioID, Vector3.zero, null));
    }

    /// <summary>Plays at a world position.</summary>
    public static AudioObject Play(string audioID, Vector3 worldPosition) {
        return Start(new AudioObject(audioID, worldPosition, null));
    }

    /// <summary>Plays attached to a transform, following it.</summary>
    public static AudioObject Play(string audioID, Transform parentObj) {
        return Start(new AudioObject(audioID, parentObj.position, parentObj));
    }

    /// <summary>Stops every playing sound with that audio ID.</summary>
    public static void Stop(string audioID) {
        foreach (var sound in playing.ToArray()) {
            if (sound.audioID == audioID)
                sound.Stop();
        }
    }

    static AudioObject Start(AudioObject sound) {
        playing.RemoveAll(s => !s.playing);
        playing.Add(sound);
        return sound;
    }
}
