using UnityEngine;
using UI = UnityEngine.UI;

public class TextBubble : Bubble
{
    [SerializeField] private UI.Text textMesh;

    /// <summary> 
    /// Setup interface and change default shown value to one more passed. 
    /// value will be showed like bonus, +123%
    /// </summary>
    /// <param name="bonus"> Value from 0f (0%) to 1f (100%) </param>
    public void Set(float bonus)
    {
        // Rounds to whole percent: 0.126 becomes 13, shown as "+13%"; negative values show as
        // "+-5%".
        int rounded = Mathf.RoundToInt(bonus * 100);
        this.textMesh.text = "+" + rounded + "%";
    }

    public void Set(string text)
    {
        this.textMesh.text = text;
    }
}
