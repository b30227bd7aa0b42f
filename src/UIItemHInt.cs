using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hint shown while an item or a building is pressed: its picture, its name and, for an
/// item, how many the player has.
/// </summary>
public class UIItemHInt : WindowBase
{
    [SerializeField] private Text titleText;
    [SerializeField] private Image icon;
    [SerializeField] private Text countText;

    public void Init(Item _item)
    {
        ItemData data = _item.Data;
        if (data == null)
            return;
        titleText.text = data.name.CapitalLocalize();
        icon.sprite = data.icon;
        countText.gameObject.SetActive(true);
        countText.text = Player.Current.Items.ItemCount(_item.id).ToString();
        Open();
    }

    public void Init(EntityData _entity)
    {
        if (_entity == null)
            return;
        titleText.text = _entity.name.CapitalLocalize();
        icon.sprite = _entity.IconGUI != null ? _entity.IconGUI : _entity.icon;
        countText.gameObject.SetActive(false);
        Open();
    }
}
