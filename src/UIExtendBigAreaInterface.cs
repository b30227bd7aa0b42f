/*
 * Handles unlocking a larger Area. Show checks for a running unlock first: with a positive
 * UnlockFinishTime it tries DoUnlock, and if that returns false it opens a progress window whose
 * action speeds the unlock up. Otherwise Init checks the player's level, sends the player to an
 * openable neighbour when this area cannot be opened yet, or opens the window listing the area's
 * price. Confirming calls DoUnlock directly.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;



public class UIExtendBigAreaInterface : UINeedItem
{
    private Area _myArea;
    private int _minLevel;
    private IList<Item> needs;

    public static event System.Action<Area> OnGlobalBuyed;

    protected void ExtendStorage()
    {
        OnGlobalBuyed.Execute(_myArea);
        _myArea.Set(true, true);
        _myArea.ToggleHighlight(false);
        Close();
    }

    public override void OkButtonClick()
    {
        _myArea.DoUnlock();
        _myArea.ToggleHighlight(false);
        Close();
    }

    private void Init(Area area)
    {
        // Removing the handler first stops repeated Init calls from stacking subscriptions to
        // hideMessage.
        SoaringText.instance.hideMessage -= instance_hideMessage;

        _myArea = area;
        _minLevel = _myArea.Level;

        if(Player.Current.level >= _minLevel)
        {
            if(!area.EnabledForOpen)
            {
                // Picks the first openable neighbour; if there is none, the method returns with no
                // message and no window.
                Area prevArea = area.Neighbours.Find(x => x.EnabledForOpen);
                if(prevArea != null)
                {
                    SoaringText.instance.Init(Language.Get("buy_prev_area"));
                    AreaManager.instance.Activate(prevArea.Index);
                    GameCamera.instance.Show(prevArea.transform.position, null, 0);
                }
                return;
            }
            if(!IsOpened)
                Open();

            needs = _myArea.ItemPrice;
            SetItems(needs, StatisticTag.RECIPE, AreaManager.instance.gameObject);
        }
        else
        {
            SoaringText.instance.Init(_minLevel, 1f);
            SoaringText.instance.hideMessage += instance_hideMessage;
        }
    }

    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        int index = 0;
        myObj = pObj;
        myTag = pTag;

        // Each item goes into the list element at its running index, with its count shown as text.
        itemsList.Clear(0);
        foreach (Item item in items)
        {
            (itemsList.getElement(index++, true) as ItemPrefab).Init(item.id, item.Count.ToString());
        }
    }

    protected void instance_hideMessage()
    {
        // The handler unsubscribes itself, so the highlight reset runs once per level message.
        SoaringText.instance.hideMessage -= instance_hideMessage;
        _myArea.ToggleHighlight(false);
    }

    public override void OnClose()
    {
        SoaringText.instance.hideMessage -= instance_hideMessage;
        _myArea.ToggleHighlight(false);
        base.OnClose();
    }

    public static void Show(Area area)
    {
        if(area.UnlockFinishTime > 0)
        {
            // A true result from DoUnlock ends here without showing the progress window.
            if(area.DoUnlock())
                return;

            GUIManager.Instance
            .GetWindow<UIProgressInterface>()
            .Open(area.UnlockFinishTime, area.UnlockTime, Language.Get("area"), () => 
            {
                area.SpeedUp();
                WindowBase.Close<UIProgressInterface>();
            });
        }
        else GUIManager.Instance.GetWindow<UIExtendBigAreaInterface>().Init(area);
    }
}
