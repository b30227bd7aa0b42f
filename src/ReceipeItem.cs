/*
 * Recipe icon in a building's recipe bar, built on the draggable item. Inactive recipes show a
 * lock and hide the decor. For garbage, farm, clicker and plant entities, active recipes show a
 * count and play a sow animation while dragged. Factory, farm, shop and administration categories
 * open the recipe hint. Other categories fall back to the item hint.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReceipeItem : DragItemPrefab
{
    protected EntityBusiness entity;

    public ItemCraftData receipeCraftData;
    [SerializeField]
    protected Image lockImage;
    [SerializeField]
    protected GameObject decor;
    [SerializeField]
    protected Animation sowItemAnim;

    protected override void Discolor(bool key)
    {
        // Locked look: lock shown and decor hidden when key is false, then base greying.
        lockImage.enabled = !key;
        decor.SetActive(key);
        
        base.Discolor(key);
    }

    protected override void SetStartPosition()
    {
        // Resets the lock's rotation along with the icon's.
        lockImage.transform.rotation = Quaternion.identity;
        base.SetStartPosition();
    }

    public void Init(Sprite basket, EntityBase _entity, ItemCraftData receipe, bool _active = true, int itemId = -1, bool _showHint = false)
    {
        // Stops any sow animation left running from an earlier use of this cell.
        sowItemAnim.CrossFade("Stop", 0);
        showHint = _showHint;
        // Stays null when the entity is not a business entity.
        entity = _entity as EntityBusiness;
        receipeCraftData = receipe;
        
        // The count shows only for active recipes of these four categories.
        showCount = _entity.EntityData.Category == EntityCategory.Garbage ||
                    _entity.EntityData.Category == EntityCategory.Farm ||
                    _entity.EntityData.Category == EntityCategory.Clicker ||
                    _entity.EntityData.Category == EntityCategory.Plant
            ? _active : false;

        countText.color = Color.white;
        
        // Calls the DragItemPrefab overload that takes a category; it sets grey state, level label
        // and count text.
        Init(basket, _entity.EntityData.Category, showCount, _active, itemId, showHint);
        SetStartPosition();
    }

    protected override void ShowHint()
    {
        if (showHint)
        {
            if (category == EntityCategory.Factory ||
                category == EntityCategory.Farm ||
                category == EntityCategory.Shop ||
                category == EntityCategory.Administration)
            {
                GUIManager.Instance.GetWindow<UIReceipeHint>().Init(receipeCraftData);
            }
            else
            {
                base.ShowHint();
            }
        }
    }
    
    protected override void HideHint()
    {
        // Closes both hint windows, because either one may have been opened.
        GUIManager.Instance.GetWindow<UIReceipeHint>().Close();
        GUIManager.Instance.GetWindow<UIItemHInt>().Close();
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        // The background hides and the sow animation plays only for items that show a count.
        if (Active && showCount && Draggable)
        {
            ActiveBG(false);
            sowItemAnim.CrossFade("Play", 0);
        }

        base.OnBeginDrag(eventData);
    }

    public override void OnEndDrag(PointerEventData eventData)
    {
        // Inactive or fixed items skip the base reset, so no drag-end hooks fire for them.
        if (Active && Draggable)
        {
            base.OnEndDrag(eventData);
        }
    }
}
