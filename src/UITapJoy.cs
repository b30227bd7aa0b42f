/*
 * A reward window that shows a gem count and grants that many bank-currency items when it closes.
 * Show adds a grant to addGems and opens the window. OnClose runs every grant added since the last
 * close, then clears the delegate and the button listeners.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;

using Vector3 = UnityEngine.Vector3;

public class UITapJoy : WindowBase {
   
    public UnityEngine.UI.Text count;
    public UnityEngine.UI.Button GetRewardButton;
    public UnityEngine.UI.Button CloseButton;
    public UnityEngine.UI.Text title;
    private Action addGems;
    private const string title_tag = "FB_FRIENDLY";
    private void AddGems(int balance)
    {
        YCoolSDK.Channel.Utils.Log("永远的");
        Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId, balance, gameObject,StatisticTag.TapJoy,Mimenia.SDK.Items.ProcessMethod.Create);
    }
    
    public void Show(int countGems)
    {
        count.text = countGems.ToString();
        addGems += () => AddGems(countGems);
        Open();
    }

    public override void OnOpen() {
        // Both buttons only close the window; the reward is granted in OnClose, not on click.
        GetRewardButton.onClick.AddListener(()=>Close());
        CloseButton.onClick.AddListener(()=>Close());
        title.text = title_tag.Localize();
        base.OnOpen();
    }

    public override void OnClose() {
        // Each Show call adds its own grant, so two Show calls before a close grant both amounts.
        addGems.Execute();
        CloseButton.onClick.RemoveAllListeners();
        GetRewardButton.onClick.RemoveAllListeners();
        addGems = null;
        base.OnClose();
    }
}
