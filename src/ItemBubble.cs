using UnityEngine;
using UI = UnityEngine.UI;

public class ItemBubble : TextBubble
{
    [SerializeField] private UI.Image icon;
    [SerializeField] private Transform panesTransform;

    /// <summary> 
    /// Setup interface and change default shown value to one more passed. 
    /// value will be showed like bonus, +123%
    /// </summary>
    /// <param name="bonus"> Value from 0f (0%) to 1f (100%) </param>
    /// <param name="sprite"> Icon to show </param>
    internal void Set(float bonus, Sprite sprite)
    {
        this.icon.sprite = sprite;
        // Shows the value through TextBubble, so 0.25 reads "+25%".
        this.Set(bonus);

        this.panesTransform.localPosition = new Vector3(-1.5f, 0f, 0f);
        // Bonus mode drops any recipe-drag hide left over from an earlier SetReciept on this
        // pooled bubble.
        UIEventManager.onReciepeDragEnd -= OnReciepeDragEnd;
    }

    private void OnEnable()
    {
        // While enabled, the bubble hides itself after the first camera drag ends;
        // GameCamera.instance must exist by now.
        GameCamera.instance.onDragEnd += OnDragEnd;
    }

    private void OnDisable()
    {
        GameCamera.instance.onDragEnd -= OnDragEnd;
    }

    private void OnDragEnd()
    {
        // Unsubscribes first, so this hide runs once per enable.
        GameCamera.instance.onDragEnd -= OnDragEnd;

        // The bubble's parent names the entry and the grandparent is the contract object that
        // Bubbles.Hide keys on.
        Transform contractTransform = base.transform.parent != null ? base.transform.parent.parent : null;
        if (contractTransform != null)
        {
            Bubbles.Hide(contractTransform, base.transform.parent.name);
        }
    }

    /// <summary> 
    /// Setup interface and change default shown value to the quantity passed. 
    /// </summary>
    /// <param name="count"> Value from 0 to infinity. This is count number </param>
    /// <param name="sprite"> Icon to show </param>
    public void SetReciept(int count, Sprite sprite)
    {
        this.panesTransform.localPosition = new Vector3(0, 0.5f, 0f);
        // Recipe mode stays on screen through camera drags and hides only when a recipe drag ends.
        GameCamera.instance.onDragEnd -= OnDragEnd;

        icon.sprite = sprite;
        Set(count.ToString());

        // Removing before adding keeps repeated calls from subscribing twice.
        UIEventManager.onReciepeDragEnd -= this.OnReciepeDragEnd;
        UIEventManager.onReciepeDragEnd += this.OnReciepeDragEnd;
    }

    private void OnReciepeDragEnd()
    {
        UIEventManager.onReciepeDragEnd -= this.OnReciepeDragEnd;
        // The explicit this check covers a bubble already destroyed when the event fires.
        if (this != null && transform.parent != null)
            Bubbles.Hide(transform.parent.GetComponent<BubbleGroup>());
    }
}
