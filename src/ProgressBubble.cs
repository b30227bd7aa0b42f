using UnityEngine;
using UI = UnityEngine.UI;

public class ProgressBubble : Bubble
{
    [SerializeField] private UI.Image progress;

    /// <summary> 
    /// Setup interface and change default shown value to the value passed. 
    /// </summary>
    /// <param name="progress"> Value from 0f (0%) to 1f (100%) </param>
    public void Set(float progress, Sprite icon)
    {
        // The icon argument is not used here; only the fill amount changes.
        this.progress.fillAmount = progress;
    }

    public float curPorgress
    {
        get { return progress.fillAmount; }
        set { progress.fillAmount = value; }
    }
}
