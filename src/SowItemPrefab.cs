/*
 * A draggable icon for a recipe or a basket in the sow and feed panels. One Init overload fills it
 * from a recipe and the other shows a plain basket sprite. Dragging plays or stops a crossfade
 * animation and can refresh the stock count. Releasing the pointer without dragging opens a hint.
 * On farms, a recipe slot is locked and labelled with the required level when the player's level
 * is below the item's level.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK.Items;

/// <summary>
/// Холст, содержащий элемент грядки! <br />
/// Свойства всех подчиненных объектов включают кроссфейд анимации запуска и остановки
/// </summary>
public class SowItemPrefab : DragItemPrefab, IPointerUpHandler {
    [SerializeField]
    protected Transform itemCountTransform;
    [SerializeField]
    protected Animation sowItemAnim;
    [System.NonSerialized]
    public ItemCraftData receipeCraftData;
    /// <summary>
    /// Id of the recipe's first component. The hint for categories other than factory and farm uses
    /// it, and so do the image and count for animals and yards.
    /// </summary>
    private int resId;

    #region Кастомы

    protected override void ShowHint() {
        // Baskets leave receipeCraftData null, so a basket never shows a hint.
        if (receipeCraftData == null) {
            return;
        }
        if (showHint) {
            if (category == EntityCategory.Factory || category == EntityCategory.Farm) {
                GUIManager.Instance.GetWindow<UIReceipeHint>().Init(receipeCraftData);
            } else {
                GUIManager.Instance.GetWindow<UIItemHInt>().Init(new Mimenia.SDK.Items.Item(ItemDatabase.instance[resId]));
            }
        }
    }

    protected void HideHint() {
        GUIManager.Instance.GetWindow<UIReceipeHint>().Close();
    }

    /// <summary>
    /// Инициализация для грядки или ячейки с нужны товаром
    /// </summary>
    public void Init(ItemCraftData receipe, EntityCategory category, bool _active = true) {
        receipeCraftData = receipe;
        sowItemAnim.CrossFade("Stop", 0);
        image.transform.localPosition = Vector3.zero;
        this.category = category;
        myId = receipe.Item.id;
        resId = receipe.Components.First().id;
        // Animals and yards show and count the item they consume instead of the produced item. For
        // example, a recipe making item 12 from component 5 shows item 5 for an animal and item 12
        // for a farm.
        int itemId = category == EntityCategory.Animal || category == EntityCategory.Yard ? resId : myId;
        ItemData itemData = ItemDatabase.instance[itemId];
        image.sprite = ItemDatabase.instance[itemId].icon;
        SetStartPosition();
        if (category == EntityCategory.Farm) {
            // A locked farm slot returns early: it is made inactive, its count badge is hidden,
            // Discolor is called with false, and it shows "lv" followed by the required level.
            if (itemData.Level > Player.Current.level) {
                Active = false;
                needLevelText.text = "lv" + itemData.Level;
                needLevelText.gameObject.SetActive(true);
                itemCountTransform.gameObject.SetActive(false);
                Discolor(false);
                return;
            }
        }
        // The count badge goes back to the same offset that OnEndDrag restores after a drag.
        itemCountTransform.localPosition = new Vector3(-39, 30);
        countText.text = Player.Current.Items.ItemCount(itemId).ToString();
        countText.enabled = true;
        needLevelText.gameObject.SetActive(false);
        itemCountTransform.gameObject.SetActive(true);
        Active = _active;
        Discolor(_active);
        return;
    }

    /// <summary>
    /// Инициализация только для корзины. <br />
    /// Иконка спрайт
    /// </summary>
    public void Init(Sprite basket, EntityCategory category, bool _active = true) {
        receipeCraftData = null;
        SetStartPosition();
        itemCountTransform.gameObject.SetActive(false);
        Discolor(_active);
        image.transform.localPosition = Vector3.zero;
        image.sprite = basket;
        this.category = category;
        // A myId of -1 marks the basket. OnBeginDrag requires myId > 0 to play its animation, so
        // the basket never plays it.
        myId = -1;
        needLevelText.gameObject.SetActive(false);
        Active = _active;
    }


    public override void OnBeginDrag(PointerEventData eventData) {
        // Only active recipe items play the animation. The hint is closed before the base drag
        // logic runs.
        if (Active && myId > 0) {
            sowItemAnim.CrossFade("Play", 0);
        }
        HideHint();
        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData) {
        sowItemAnim.CrossFade("Stop", 0);
        itemCountTransform.localPosition = new Vector3(-39, 30);
        base.OnEndDrag(eventData);
    }

    public override void OnDrag(PointerEventData eventData) {
        // Only active farm items refresh the count during a drag, reading the live inventory.
        // Inside this branch the category is always Farm, so the count read is for myId.
        if (Active && category == EntityCategory.Farm)
            countText.text = Player.Current.Items.ItemCount(category == EntityCategory.Animal || category == EntityCategory.Yard ? resId : myId).ToString();
        base.OnDrag(eventData);
    }

    public void OnPointerUp(PointerEventData eventData) {
        // isDrug comes from the base class. A pointer release that ends a drag does not show the
        // hint.
        if (!isDrug) {
            ShowHint();
        }
    }

    #endregion
}
