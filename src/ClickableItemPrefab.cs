/*
 * Item icon views that pulse their icon when pressed and open a hint window for the item. Awake
 * sets up one scale tween that grows the icon to 1.2 times its size over 0.15 seconds, and its
 * finish callback plays it back. OnPointerDown starts that pulse and then calls ShowHint. The Init
 * overloads store the item id in myId, set the icon and count text, and turn hints on. ShowHint
 * later reads myId to pick the hint to show.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickableItemPrefab : ItemPrefab, IPointerDownHandler
{
    [SerializeField]
    protected TweenScale iconScaleTweener;

    public int ItemId
    {
        get
        {
            return myId;
        }
    }

    protected int myId;
    [SerializeField]
    protected bool showHint;
    /// <summary>
    /// Picks between the item hint and the entity hint in ShowHint; the shown code only ever sets
    /// it to true.
    /// </summary>
    protected bool isItem = true;

    /// <summary>
    /// Virtual so subclasses can extend the setup; overrides must call base or the tween is never
    /// configured.
    /// </summary>
    protected virtual void Awake()
    {
        iconScaleTweener.method = UITweener.Method.EaseInOut;
        iconScaleTweener.@from = Vector3.one;
        iconScaleTweener.to = Vector3.one * 1.2f;
        iconScaleTweener.duration = 0.15f;
        iconScaleTweener.SetOnFinished(new EventDelegate(OnTweenerFinished));
    }

    /// <summary>
    /// Runs when the tween ends in either direction. Only a finished grow starts the shrink, so
    /// each press gives one up-and-back pulse and no endless loop.
    /// </summary>
    void OnTweenerFinished()
    {
        if (iconScaleTweener.direction == AnimationOrTween.Direction.Forward)
        {
            iconScaleTweener.PlayReverse();
        }
    }

    protected void MaximazeIcon()
    {
        // Resetting first lets a new press restart the pulse even while an earlier one is still
        // running.
        iconScaleTweener.ResetToBeginning();
        iconScaleTweener.PlayForward();
    }

    protected void MinIcon()
    {
        // Snaps the scale straight back to normal, which drag code needs when an icon is dropped
        // mid-pulse.
        image.transform.localScale = Vector3.one;
    }

    public virtual void Init(int id, int count, int need, bool _showCount = true)
    {
        myId = id;
        showHint = true;
        image.sprite = ItemDatabase.instance[id].icon;
        // Shows held/needed, e.g. count 3 and need 5 gives "3/5" in the bad colour; count 5 and
        // need 5 is good.
        countText.text = string.Format("{0}/{1}", count, need);

        if (count >= need)
        {
            countText.color = GUIItem.GoodColor;
        }
        else
        {
            countText.color = GUIItem.BadColor;
        }
    }
        
    public override void Init(int id, string count)
    {
        base.Init(id, count);
        showHint = true;
        myId = id;
    }
        
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        MaximazeIcon();
        ShowHint();
    }

    /// <summary>
    /// Does nothing when hints are off or the id is the player's coin id.
    /// </summary>
    protected virtual void ShowHint()
    {
        if (showHint)
        {
            if (myId == Player.Current.Items.Coins.id)
            {
                return;
            }
            
            if (isItem)
            {
                GUIManager.Instance.GetWindow<UIItemHInt>().Init(new Item(myId));
            }
            else
            {
                GUIManager.Instance.GetWindow<UIItemHInt>().Init(EntityDatabase.instance[myId]);
            }
        }
    }
    
    protected virtual void HideHint()
    {
        GUIManager.Instance.GetWindow<UIItemHInt>().Close();
    }
}
