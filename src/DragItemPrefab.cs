/*
 * Recipe and item icons that can be dragged across the canvas. On drag start the icon image is
 * moved under dragParentTransform so it draws above its neighbours. During a drag it follows the
 * pointer. On drag end it returns under myTransform. Drag start and end are announced through the
 * UIEventManager hooks. Active and Draggable both have to be true for a drag to move anything.
 * OnPointerDown has to run first, because it sets the myCanvas that OnDrag uses. The Init
 * overloads reset ActionOnDrag, the grey state and the count text for the different screens that
 * reuse this prefab.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class DragItemPrefab : ClickableItemPrefab, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [SerializeField]
    protected Image bg;
    [SerializeField]
    protected Transform myTransform;
    [SerializeField]
    protected Transform dragParentTransform;
    [SerializeField]
    protected Text needLevelText;
    protected bool showCount;
    protected Mimenia.SDK.Entities.EntityCategory category;
    /// <summary>
    /// True while the icon is being dragged; SetStartPosition clears it.
    /// </summary>
    public bool isDrug;
    protected bool Active = true;
    public bool Draggable = true;
    /// <summary>
    /// Taken from the main interface on each press and used by OnDrag to map the pointer into
    /// canvas space.
    /// </summary>
    protected Canvas myCanvas;

    static Color White = Color.white;
    static Color Yellow = new Color(1, 250 / 255f, 68 / 255f, 1);

    static Color Red = new Color(1, 82 / 255f, 62 / 255f, 1);

    protected override void Awake()
    {
        base.Awake();
        if (dragParentTransform == null)
        {
            // With no drag parent set in the inspector, the dragged icon is lifted only to this
            // item's own parent.
            dragParentTransform = myTransform.parent;
        }
    }

    public void ActiveBG(bool key)
    {
        if (bg != null)
        {
            bg.gameObject.SetActive(key);
        }
    }

    public void SetActive(bool _isActive)
    {
        Active = _isActive;
        Discolor(_isActive);
    }

    /// <summary>
    /// key true gives full colour with default materials, and key false gives the grayscale
    /// material on both icon and background. Both cases also set the optional SpriteToggle on bg.
    /// </summary>
    protected virtual void Discolor(bool key)
    {
        SpriteToggle STbg = bg.GetComponent<SpriteToggle>();
        if (STbg != null)
        {
            STbg.Active = key;
        }
        image.material = !key ? Materials.Get(MaterialType.Grayscale) : null;
        bg.material = !key ? Materials.Get(MaterialType.Grayscale) : null;
    }

    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        if (Active && Draggable)
        {
            HideHint();
            countText.enabled = false;
            isDrug = true;
            // Reparenting lets the icon leave this item's layout while it follows the pointer.
            image.transform.SetParent(dragParentTransform);
            image.transform.SetAsLastSibling();

            if (UIEventManager.onReciepeDragStart != null)
            {
                UIEventManager.onReciepeDragStart(myId);
            }
        }
    }

    Action ActionOnDrag;

    public virtual void OnDrag(PointerEventData eventData)
    {
        if (Active && Draggable)
        {
            image.transform.SetAsLastSibling();
            Vector2 localPoint;
            // Converts the mouse position into the canvas rectangle's local space through the
            // canvas camera, then back to a world position, so the icon stays under the pointer
            // for any canvas mode.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out localPoint);
            image.transform.position = myCanvas.transform.TransformPoint(localPoint);

            // Only the itemCount overload of Init sets this action, which refreshes the held count
            // while dragging; the other overloads set it to null.
            ActionOnDrag.Execute();
        }
    }

    /// <summary>
    /// Runs with no Active check, so the icon always goes back home and the end hooks always fire.
    /// </summary>
    public virtual void OnEndDrag(PointerEventData eventData)
    {
        if (showCount)
        {
            countText.enabled = true;
        }

        ReceiptDragEnd();
    }

    protected void ReceiptDragEnd()
    {
        // Moves the icon back under this item at its centre, normal scale, then fires the end
        // hooks in order: onReciepeDragEnd, then onAfterReciepeDragEnd.
        image.transform.SetParent(myTransform);
        image.transform.localPosition = Vector3.zero;
        image.transform.SetAsLastSibling();
        MinIcon();
        if (UIEventManager.onReciepeDragEnd != null)
        {
            UIEventManager.onReciepeDragEnd();
        }
        if (UIEventManager.onAfterReciepeDragEnd != null)
        {
            UIEventManager.onAfterReciepeDragEnd();
        }
        ActiveBG(true);
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // Canvas is refreshed here because OnDrag needs it and a press always comes before a drag.
        myCanvas = UIMainInterface.MainInterface.myCanvas;
        MaximazeIcon();
        if (showHint)
        {
            ShowHint();
        }
    }

    /// <summary>
    /// Each time the object is enabled it undoes any drag left unfinished when it was disabled.
    /// </summary>
    protected void OnEnable()
    {
        SetStartPosition();
    }

    protected virtual void SetStartPosition()
    {
        image.transform.SetParent(myTransform);
        // Sibling index 1 places the icon just after the first child in the item's hierarchy.
        image.transform.SetSiblingIndex(1);
        isDrug = false;
        ActiveBG(true);
        MinIcon();
        image.transform.localPosition = Vector3.zero;
        image.transform.rotation = Quaternion.identity;
        if (needLevelText != null)
        {
            needLevelText.transform.rotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Here the default for _showCount is false. Calls made through a ClickableItemPrefab reference
    /// still get the base default of true.
    /// </summary>
    public override void Init(int id, int count, int need, bool _showCount = false)
    {
        ActionOnDrag = null;
        Active = true;
        SetStartPosition();
        showCount = _showCount;
        base.Init(id, count, need, _showCount);
    }

    public void Init(Sprite basket, EntityCategory category, bool _showCount = false, bool _active = true, int itemId = -1, bool _showHint = false)
    {
        ActionOnDrag = null;
        myId = itemId;
        Discolor(_active);
        image.transform.localPosition = Vector3.zero;
        image.sprite = basket ?? image.sprite;
        this.category = category;
        Active = _active;
        showHint = _showHint;

        // Inactive entries show a level label in place of the count, made from itemId, e.g. itemId
        // 5 gives "lvl5".
        needLevelText.enabled = !_active;

        if (!_active)
        {
            needLevelText.text = ("lvl" + itemId);
        }

        showCount = _showCount;
        countText.enabled = _showCount;
        if (_showCount)
        {
            int count = Player.Current.Items.ItemCount(itemId);
            countText.text = count.ToString();
        }
    }

    public void Init(Sprite basket, EntityCategory category, int itemCount, int itemId = -1, bool _showCount = false)
    {
        // The lambda captures itemId, so each drag frame shows the current held amount of that
        // item.
        ActionOnDrag = ()=> { countText.text = Player.Current.Items.ItemCount(itemId).ToString(); };

        myId = itemId;
        Discolor(true);
        image.transform.localPosition = Vector3.zero;
        image.sprite = basket ?? image.sprite;
        this.category = category;
        needLevelText.enabled = false;
        Active = true;
        showCount = _showCount;
        countText.text = itemCount.ToString();
        countText.enabled = showCount;
    }
    /// <summary>
    /// Same held/needed text and colour rule as the base Init, e.g. count 2 and need 4 gives "2/4"
    /// in the bad colour.
    /// </summary>
    public void Init(Sprite basket, EntityCategory category, int need, int count, int itemId, bool _showCount = false)
    {
        ActionOnDrag = null;
        myId = itemId;
        Discolor(true);
        image.transform.localPosition = Vector3.zero;
        image.sprite = basket ?? image.sprite;
        this.category = category;
        needLevelText.enabled = false;
        Active = true;
        countText.text = string.Format("{0}/{1}", count, need);
        showCount = _showCount;
        countText.enabled = showCount;

        if (count >= need)
            countText.color = GUIItem.GoodColor;
        else
            countText.color = GUIItem.BadColor;
    }
}
