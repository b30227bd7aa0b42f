/*
 * Plays the Animator state named at a rounded float index whenever that index changes; Reset fills
 * the name list from the controller's clips.
 */
using UnityEngine;

public class PlayAnimMecanim : MonoBehaviour
{
    public Animator Anim;
    public string[] Animations;

    public float CurrentClipIndex = -1;
    private int previousClip = -1;

    void Reset()
    {
        Anim = GetComponentInChildren<Animator>();
        Animations = new string[Anim.runtimeAnimatorController.animationClips.Length];
        var i = 0;
        foreach (var anim in Anim.runtimeAnimatorController.animationClips)
            Animations[i++] = anim.name;
    }

    void Update()
    {
        if (CurrentClipIndex < 0)
            return;
        // Rounding makes 1.4 and 0.6 both select clip 1, so small changes that round to the same
        // index do not restart the state.
        var clipIndex = Mathf.RoundToInt(CurrentClipIndex);
        if (clipIndex == previousClip)
            return;

        Anim.Play(Animations.GetClamped(clipIndex));
        previousClip = clipIndex;
    }
}
