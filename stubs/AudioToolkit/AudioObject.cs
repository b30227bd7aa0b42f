// Stand-in for ClockStone Audio Toolkit's AudioObject (global namespace), plain: one sound that AudioController
// started, its audio ID, where it plays, and whether it plays; fades only record their length.
using UnityEngine;

public class AudioObject {
    internal readonly string audioID;
    internal readonly Vector3 position;
    internal readonly Transform parent;
    internal bool playing = true;
    internal float fadeInLength;
    internal float fadeOutLength;

    internal AudioObject(string audioID, Vector3 position, Transform parent) {
        this.audioID = audioID;
        this.position = position;
        this.parent = parent;
    }

    public void Stop() {
        playing = false;
    }

    /// <summary>Stops after fading out over fadeOutLength seconds (the stand-in stops it at once).</summary>
    public void Stop(float fadeOutLength) {
        this.fadeOutLength = fadeOutLength;
        playing = false;
    }

    /// <summary>Fades the sound in over fadeInLength seconds.</summary>
    public void FadeIn(float fadeInLength) {
        this.fadeInLength = fadeInLength;
    }
}
