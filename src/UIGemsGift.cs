using System;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a gift (an item and its count) for a finished task; the gift is handed over when the
/// window closes, by its button or otherwise, so it cannot be lost.
/// </summary>
public class UIGemsGift : WindowBase
{
    [SerializeField] private Text titleText;
    [SerializeField] private Image icon;
    [SerializeField] private Text countText;
    [SerializeField] private Button takeButton;

    private Action onTake;

    protected override void Awake()
    {
        base.Awake();
        takeButton.onClick.AddListener(Close);
    }

    public void Init(Action _onTake, int _itemId, int _count, string _title)
    {
        onTake = _onTake;
        titleText.text = _title;
        ItemData data = ItemDatabase.instance[_itemId];
        icon.sprite = data != null ? data.icon : null;
        countText.text = _count.ToString();
        Open();
    }

    public override void OnClose()
    {
        Action take = onTake;
        onTake = null;
        take.Execute();
        base.OnClose();
    }
}
