/*
 * Window for a port that lists the distinct items requested by the port. Show gets the window from
 * GUIManager and calls Init, which shows a localized floating message instead of opening while an
 * arrival is pending and the port is unavailable; otherwise it opens the window and fills the
 * list.
 */
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class UISpeedUpPortInterface : WindowBase
{
    [SerializeField]
    protected Button closeButton;

    [SerializeField]
    protected Button extendButton;

    [SerializeField]
    protected GroupLayoutPool nextOrders;

    EntityPort port;

    string localeKey = "boat_comes";

    protected override void Awake()
    {
        base.Awake();
        // The port is looked up once, from the current player's entities.
        port = Mimenia.SDK.Player.Current.Entities.GetEntity<EntityPort>();
    }

    private void CloseWindow()
    {
        Close();
    }

    private void SpeedUp()
    {
        Close();
    }

    public override void OnOpen()
    {
        // Listeners are added on each open and removed in OnClose, so repeated openings do not
        // stack handlers.
        closeButton.onClick.AddListener(CloseWindow);
        extendButton.onClick.AddListener(SpeedUp);
    }

    public override void OnClose()
    {
        closeButton.onClick.RemoveAllListeners();
        extendButton.onClick.RemoveAllListeners();
    }

    private void SetNextOrder()
    {
        var requests = port.Requests;

        var itemArray = new List<int>();

        foreach (var request in requests)
        {
            // Null requests are skipped before item ids are collected.
            if (request != null)
                itemArray.AddOnce(request.Item.id);
        }

        var index = 0;
        foreach (var itemId in itemArray)
        {
            // Rows are filled in itemArray order, one per collected id.
            var element = nextOrders.getElement(index, true, true).GetComponent<ItemPrefab>();
            element.Init(itemId);
            index++;
        }
    }

    private void Init()
    {
        // Both conditions must hold to block opening: a pending arrival time and an unavailable
        // port.
        if (port.NextArriveTime > 0 && !port.IsAvailible)
        {
            SoaringText.instance.Init(Language.Get(localeKey));
            return;
        }

        Open();
        SetNextOrder();
    }

    public static void Show(FlyingShip ship)
    {
        var instance = Mimenia.SDK.GUI.GUIManager.Instance.GetWindow<UISpeedUpPortInterface>();
        instance.Init();
    }
}
