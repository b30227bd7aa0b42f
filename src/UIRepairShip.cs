/*
 * The ship-repair version of the picture buy window. Show fetches the shared window from
 * GUIManager, stores the upgrade callback and fills the list with the given items. OK runs the
 * callback if it exists and closes. The locale keys below name the title and description.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine.UI;


public class UIRepairShip : UINeedBuyItemWithPicture
{
    private Action _onUpgrade;

    public static void Show(IList<Item> items, Action onUpgrade, StatisticTag pTag, UnityEngine.GameObject pObj)
    {
        GUIManager.Instance.GetWindow<UIRepairShip>().Set(items, onUpgrade, pTag, pObj);
    }

    private void Set(IList<Item> items, Action onUpgrade, StatisticTag pTag, UnityEngine.GameObject pObj)
    {
        // Replaces any callback from an earlier Show.
        this._onUpgrade = onUpgrade;
        this.SetItems(items, pTag, pObj);
    }

    /// <summary>
    /// A missing callback is skipped before closing.
    /// </summary>
    public override void OkButtonClick()
    {
        if (this._onUpgrade != null)
            this._onUpgrade();
        this.Close();
    }

    protected override string LocaleKeyDescription()
    {
        return "repair_ship_text";
    }

    protected override string LocaleKeyTitle()
    {
        return "repair_ship";
    }
}
