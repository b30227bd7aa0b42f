/*
 * A confirmation window showing item costs and a gem price, which reports whether the player
 * accepted. Set stores the decline callback and clears the accepted flag. The OK listener added in
 * Set sets the flag, runs the accept callback and closes the window. The handler attached to
 * OnThisClosed in Awake runs the decline callback unless that flag is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Items;
using UnityEngine.UI;


public class UINeedResourcesInterface : WindowBase
{
    [SerializeField]
    private Text priceText;

    /// <summary>
    /// True only after the OK listener from Set has run; Set resets it each time.
    /// </summary>
    private bool _isAccepted;
    private Payment.EventHandler _onPayDeclined;

    [SerializeField]
    protected Button closeButton;
    [SerializeField]
    protected Button okButton;
    [SerializeField]
    protected GroupLayoutPool itemsList;

    protected StatisticTag myTag;
    protected GameObject myObj;

    protected override void Awake()
    {
        this.closeButton.onClick.AddListener(this.Close);
        this.OnThisClosed += this.OnThisClosedMethod;
    }

    public virtual void OkButtonClick()
    {
    }

    public override void OnClose()
    {
        this.closeButton.onClick.RemoveAllListeners();
        this.okButton.onClick.RemoveAllListeners();
    }

    private void OnThisClosedMethod()
    {
        if (!this._isAccepted && this._onPayDeclined != null)
            this._onPayDeclined();
    }

    public void Set(List<Item> items, int gems, Payment.EventHandler onPayAccepted, 
        Payment.EventHandler onPayDeclined, StatisticTag pTag, GameObject pObj)
    {
        this.myObj = pObj;
        this.myTag = pTag;

        this._isAccepted = false;
        this._onPayDeclined = onPayDeclined;

        // The callbacks and flag are stored before this check, so a null list closes the window
        // with _isAccepted still false.
        if (items == null)
        {
            this.Close();
            return;
        }

        // Captures this call's onPayAccepted, so each Set binds its own accept callback.
        this.okButton.onClick.AddListener(() =>
        {
            this._isAccepted = true;

            if (onPayAccepted != null)
                onPayAccepted();
            this.Close();
        });

        this.SetItems(items, pTag, pObj);
        this.priceText.text = gems.ToString();
    }

    public override void OnOpen()
    {
        this.closeButton.onClick.AddListener(() => { this.Close(); });
        this.okButton.onClick.AddListener(this.OkButtonClick);
    }

    public void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        int prefabIndex = 0;
        itemsList.Clear();
        // Each pooled element is cast to Component to reach its ClickableItemPrefab, which
        // receives the item's id and count.
        foreach (var elem in items)
            ((Component)itemsList.getElement(prefabIndex++, true, true)).
                GetComponent<ClickableItemPrefab>().Init(elem.id, elem.Count.ToString());
    }

}
