/*
 * List row for a port order that shows an amount, an icon and a check mark. Set hides the row when
 * it is inactive; otherwise it shows the amount and picks a look: opened plays the check mark in
 * through Complete, a row already marked done keeps the done look, and any other row shows the
 * label and icon with both tweens reversed. Set does not clear the done flag once Done has set it.
 */
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class UIPortOrderItem : GUIItem
{
    [SerializeField]
    private Button button;

    [SerializeField]
    private Text label;

    [SerializeField]
    private Image icon;

    [SerializeField]
    private Image box;

    [SerializeField]
    private Image top;

    [SerializeField]
    private Image list;

    [SerializeField]
    private TweenAlpha topAlphaTweener;

    [SerializeField]
    private TweenScale checkMarkScaleTweener;

    private System.Action<int, UIPortOrderItem> onClick;

    public bool done = false;

    private void Awake()
    {
        // onClick is read at click time, so the callback from the latest Set is used and a null
        // callback is ignored.
        button.onClick.AddListener(() =>
        {
            if (onClick != null)
            {
                onClick(index, this);
            }
        });
        checkMarkScaleTweener.duration = 0.2f;
        checkMarkScaleTweener.method = UITweener.Method.BounceIn;
        topAlphaTweener.duration = 0.2f;
    }

    public void Set(bool active, bool opened = false, bool highlighted = false, Sprite icon = null, int amount = 1, System.Action<int, UIPortOrderItem> onClick = null)
    {
        if (!active)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);
        label.text = amount.ToString();

        if (opened)
        {
            Complete();
        }
        else
        {
            if (done)
            {
                Done();
            }
            else
            {
                done = false;
                label.enabled = true;
                list.enabled = true;
                this.icon.enabled = true;
                topAlphaTweener.PlayReverse();
                checkMarkScaleTweener.PlayReverse();
            }
        }

        // The icon and callback are assigned on every active Set, whichever look was chosen.
        this.icon.sprite = icon;
        this.onClick = onClick;
    }

    public void Complete()
    {
        label.enabled = true;
        list.enabled = true;
        icon.enabled = true;
        topAlphaTweener.PlayReverse();
        checkMarkScaleTweener.PlayForward();
    }

    /// <summary>
    /// Fades the top in, retracts the check mark and hides the label, list and icon.
    /// </summary>
    public void Done()
    {
        done = true;
        topAlphaTweener.PlayForward();
        checkMarkScaleTweener.PlayReverse();
        label.enabled = false;
        list.enabled = false;
        icon.enabled = false;
    }

    public void Highlight()
    {

    }
}
