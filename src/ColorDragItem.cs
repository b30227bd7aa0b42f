/*
 * Drag item that turns grey and shows the ruby image when the player holds none of the item. When
 * the player holds some, it stays in colour and the ruby is hidden.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;

public class ColorDragItem : DragItemPrefab
{
    [SerializeField]
    Image ruby;

    public override void Init(int id)
    {
        myId = id;
        image.sprite = ItemDatabase.instance[id].icon;

        // Holding any amount keeps the colours; holding zero greys it out, and the next line shows
        // the ruby in that case.
        Discolor(Player.Current.Items.ItemCount(id) != 0);
        ruby.enabled = Player.Current.Items.ItemCount(id) == 0;
    }

    public override void Init(int id, int count, int need, bool _showCount = true)
    {
        // The base Init does not recolour, so the grey state set here survives the call below.
        Active = true;
        Discolor(Player.Current.Items.ItemCount(id) != 0);
        ruby.enabled = Player.Current.Items.ItemCount(id) == 0;

        base.Init(id, count, need, _showCount);
    }
}
