using System;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown while a road or path is edited: the price of the new cells and the confirm and cancel
/// buttons. Its backdrop is transparent, so taps on the map reach the road through
/// WindowBackground.MapClick.
/// </summary>
public class UIRoadEditInterface : WindowBase
{
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button cancelButton;
    [SerializeField] private Text priceText;

    private Action onConfirm;
    private Action onCancel;

    protected override void Awake()
    {
        base.Awake();
        // The road closes this window itself when it leaves edit mode.
        confirmButton.onClick.AddListener(() => { if (onConfirm != null) onConfirm(); });
        cancelButton.onClick.AddListener(() => { if (onCancel != null) onCancel(); });
    }

    public void Init(Action _onConfirm, Action _onCancel)
    {
        onConfirm = _onConfirm;
        onCancel = _onCancel;
    }

    public void UpdateText(int _price)
    {
        priceText.text = _price.ToString();
    }

    public override void OnOpen()
    {
        base.OnOpen();
        WindowBackground.ShowTransparent(this);
    }

    public override void OnClose()
    {
        onConfirm = null;
        onCancel = null;
        base.OnClose();
    }
}
