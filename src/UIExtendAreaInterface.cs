/*
 * Offers the purchase of an Area. Show fetches the window, and Init compares the player's level
 * with the area's level. It then either opens the window with the area's price or shows the
 * required level as floating text. Confirming pays that price, and the payment callback marks the
 * area set and closes the window; every close removes the area's highlight.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;




public class UIExtendAreaInterface : UINeedBuyItemWithPicture
{
    private Area _myArea;
    private int _minLevel;
    private IList<Item> needs;



    protected void ExtendStorage()
    {
        _myArea.Set(true, true);
        _myArea.ToggleHighlight(false);
        Close();
    }

    public override void OkButtonClick()
    {
        Payment.Pay(needs, StatisticTag.HOME_LOCATION, ExtendStorage, null, AreaManager.instance.gameObject);
    }

    private void Init(Area area)
    {
        _myArea = area;
        _minLevel = _myArea.Level;
        if(Player.Current.level >= _minLevel)
        {
            if(!IsOpened)
                Open();
            needs = _myArea.ItemPrice;
            SetItems(needs, StatisticTag.RECIPE, AreaManager.instance.gameObject);
        }
        else
        {
            SoaringText.instance.Init(_minLevel, 1f);
            // The highlight is dropped once the level message hides.
            SoaringText.instance.hideMessage += instance_hideMessage;
        }
    }

    protected void instance_hideMessage()
    {
        _myArea.ToggleHighlight(false);
    }

    public override void OnClose()
    {
        _myArea.ToggleHighlight(false);
        base.OnClose();
    }

    public static void Show(Area area)
    {
        GUIManager.Instance.GetWindow<UIExtendAreaInterface>().Init(area);
    }

    protected override string LocaleKeyDescription()
    {
        return "get_area_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "learn_area";
    }
}
