/*
 * Base item cell that holds an icon and a count text; subclasses build on its Init overloads. The
 * overloads fill the icon from the item database or from a given sprite. Some also set the count
 * text, and some colour it by whether the player holds enough.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;
public class ItemPrefab : GUIItem
{
    [SerializeField]
    protected Text countText;
    [SerializeField]
    protected Image image;
    
    public virtual void Init(Mimenia.SDK.Items.Item component)
    {
        image.sprite = ItemDatabase.instance[component.id].icon;

        int count = (int)component.Count;
        int needCount = Player.Current.Items.ItemCount(component.id);

        if (needCount >= count)
        {
            countText.color = GUIItem.GoodColor;
        }
        else
        {
            countText.color = GUIItem.BadColor;
        }

        // Text is required then held, e.g. 5 required and 7 held gives "5/7" in the good colour; 5
        // required and 3 held gives "5/3" in the bad colour.
        countText.text = string.Concat(count, "/", needCount);
    }

    public virtual void Init(int id, string count)
    {
        ItemData itemData = ItemDatabase.instance[id];
        
        // An id missing from the database leaves the image without a sprite.
        image.sprite = itemData != null ? itemData.icon : null;
        countText.color = Color.white;
        countText.text = count;
    }

    public virtual void Init(Sprite _sprite, string _text = null)
    {
        image.sprite = _sprite;
        // A null or empty text leaves the current count text in place.
        if (countText == null || string.IsNullOrEmpty(_text))
        {
            return;
        }
        
        countText.text = _text;
    }

    public void Init(Sprite _sprite, Color _color, string _text = null)
    {
        Init(_sprite, _text);
        // The colour is set even when the text was left unchanged.
        countText.color = _color;
    }

    public virtual void Init(int id)
    {
        image.sprite = ItemDatabase.instance[id].icon;
    }

    public void SetImage(Sprite _sprite)
    {
        image.sprite = _sprite;
    }
}
