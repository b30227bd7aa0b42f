/*
 * Shows one storage slot as either an item or an entity; each Init clears the other backing field,
 * and whichever stays set chooses the hint content and the click behaviour.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;

public class StorageItem : ClickableItemPrefab
{
    private Item _myItem;
    private EntityData entityData;
    // Use this for initialization
    public void Init(Item item)
    {
        ItemData data = ItemDatabase.instance[item.id];
        entityData = null;
        _myItem = item;
        this.image.sprite = data.icon;
        // Items already placed in the festival list are subtracted: Count 10 with 3 listed shows
        // 7, and with no festival window the full count shows.
        int countInInventory = (int)item.Count - (UINewFestivalInterface.Instance != null ? UINewFestivalInterface.Instance.ItemInListCount(item.Data, null) : 0);
        countText.text = countInInventory.ToString();
    }

    public void Init(EntityData entity)
    {
        _myItem = null;
        this.entityData = EntityDatabase.instance[entity.id];
        this.image.sprite = entityData.icon;
        // The number comes from the entities of that id now in the player's storage, not from the
        // passed data.
        int count = Mimenia.SDK.Player.Current.Entities.GetEntitiesInStorage(entityData.id).Count;
        countText.text = count.ToString();
    }

    protected override void ShowHint()
    {
        if (showHint)
        {
            if (_myItem != null)
            {
                GUIManager.Instance.GetWindow<UIItemHInt>().Init(_myItem);
            }
            else
            {
                GUIManager.Instance.GetWindow<UIItemHInt>().Init(entityData);
            }
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // While the goods-loading window is active, clicking an item selects it there; entity
        // slots always use the base click.
        if (_myItem != null && UILoadGoods.Instance != null && UILoadGoods.Instance.isActiveAndEnabled)
        {
            UILoadGoods.Instance.SelectItem(_myItem.Data);
        }
        else
        {
            base.OnPointerDown(eventData);
        }
    }
}
