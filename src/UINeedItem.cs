/*
 * A window that lists required items, showing each as a clickable prefab with its id and count,
 * with a close button and an OK button. OnOpen adds the button listeners and OnClose removes every
 * listener from both buttons. Show fetches the shared window from GUIManager, opens it, fills the
 * list, then adds one more OK listener.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using Mimenia.SDK.Plugins;

public class UINeedItem : WindowBase
{
    [SerializeField]
    protected Button closeButton;

    [SerializeField]
    protected Button okButton;

    [SerializeField]
    protected GUIList itemsList;

    protected StatisticTag myTag;
    protected GameObject myObj;

    public virtual void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        int prefabIndex = 0;
        itemsList.Clear();
        // Prefab slots are taken in order from index 0, one for each item.
        foreach (var elem in items)
            (itemsList.getElement(prefabIndex++) as ClickableItemPrefab).Init(elem.id, elem.Count.ToString());
    }

    public virtual void OkButtonClick()
    {
    }

    public override void OnOpen()
    {
        this.closeButton.onClick.AddListener(() => { this.Close(); });
        this.okButton.onClick.AddListener(this.OkButtonClick);
    }

    public override void OnClose()
    {
        this.closeButton.onClick.RemoveAllListeners();
        this.okButton.onClick.RemoveAllListeners();
    }

    public static void Show(IList<Item> items, string titleText, StatisticTag pTag, GameObject pObj)
    {
        UINeedItem wnd = GUIManager.Instance.GetWindow<UINeedItem>();

        wnd.Open();
        wnd.SetItems(items, pTag, pObj);

        // Added after Open, so this listener closes the window alongside whatever OK listeners are
        // already attached.
        wnd.okButton.onClick.AddListener(() => { wnd.Close(); });
    }

    
}
