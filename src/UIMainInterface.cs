using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main screen's interface: the canvas the dragged icons live on, the house button that
/// takes a dragged building into storage, the special offer button, the Facebook button and the
/// button home from a friend's town.
/// </summary>
public class UIMainInterface : MonoBehaviour
{
    public static UIMainInterface MainInterface;

    public Canvas myCanvas;
    public Button SpecialOfferButton;
    [SerializeField] private Text offerTimeText;
    /// <summary>
    /// The drop target (an InStorageButton) shown while a storeable building is dragged.
    /// </summary>
    [SerializeField] private GameObject houseButton;
    [SerializeField] private GameObject fbButton;
    [SerializeField] private Button homeButton;

    /// <summary>
    /// False while a level-up is waiting to be shown.
    /// </summary>
    [NonSerialized] public bool LvlUpWindowCompleted = true;

    private Transform lastDragged;

    /// <summary>
    /// The building being dragged on the map, or null.
    /// </summary>
    public Transform draggedObject
    {
        get
        {
            if (Map.instance == null) return null;
            MapObject dragged = Map.instance.CurrenltyDragged;
            return dragged != null ? dragged.transform : null;
        }
    }

    private void Awake()
    {
        MainInterface = this;
        if (houseButton != null) houseButton.SetActive(false);
        homeButton.onClick.AddListener(Players.ReturnHome);
        Player.OnLevelUpAnimation += ShowLevelUp;
        Player.OnAfterLoaded += OnAfterLoaded;
    }

    private void OnDestroy()
    {
        Player.OnLevelUpAnimation -= ShowLevelUp;
        Player.OnAfterLoaded -= OnAfterLoaded;
    }

    /// <summary>
    /// A friend's town shows the button home; the home town shows the Facebook button while its
    /// quests are not all done (their stage is loaded with the town).
    /// </summary>
    private void OnAfterLoaded(Player _player, bool _firstLoad)
    {
        homeButton.gameObject.SetActive(!_player.IsCurrent());
        if (_player.IsCurrent())
            ShowFBButton(!UISuperFriendly.QuestDone);
    }

    /// <summary>
    /// Once the experience bar has run up to a new level, the level-up message tells the level and
    /// its reward; taking it pays the reward and ends the pending level-up.
    /// </summary>
    private void ShowLevelUp(Player _player)
    {
        if (LvlUpWindowCompleted || !_player.IsCurrent())
            return;
        List<Item> reward = PlayerExperience.BasicReward(_player.level);
        UIDialog.ShowQueued(Language.Get("level_up_title", _player.level),
            Language.Get("level_up_reward", (int)reward[0].Count, (int)reward[1].Count),
            new UIDialog.ButtonInfo("level_up_take", () =>
            {
                PlayerExperience.TakeReward();
                LvlUpWindowCompleted = true;
            }, UIDialog.ButtonType.Blue, true));
    }

    /// <summary>
    /// The house button comes up when a storeable building starts being dragged and goes when the
    /// drag ends.
    /// </summary>
    private void Update()
    {
        Transform dragged = draggedObject;
        if (dragged == lastDragged) return;
        // A building dropped on the button: the button ends the drop and hides itself.
        if (dragged == null && InStorageButton.imWork) return;
        lastDragged = dragged;
        if (dragged == null)
        {
            ShowHouseButton(false);
            return;
        }
        MapObject mapObject = dragged.GetComponent<MapObject>();
        ShowHouseButton(mapObject != null && mapObject.data != null && mapObject.data.Storeable);
    }

    public void ShowHouseButton(bool _show)
    {
        if (houseButton != null) houseButton.SetActive(_show);
    }

    /// <summary>
    /// Ends the drop of a building on the house button, which left it in the map's drag: it goes
    /// back where it stood at once, declined or before a confirmed move takes it off the map; the
    /// button goes a frame later.
    /// </summary>
    public IEnumerator ResetObject(bool _cancel)
    {
        if (Map.instance != null && Map.instance.CurrenltyDragged != null)
            Map.instance.DragCancel();
        yield return null;
        ShowHouseButton(false);
    }

    public void UpdateOfferTime(long _seconds)
    {
        if (offerTimeText != null) offerTimeText.text = Clocks.SecToTime(_seconds);
    }

    public void RefreshOfferButton(bool _active)
    {
        if (SpecialOfferButton != null) SpecialOfferButton.gameObject.SetActive(_active);
    }

    public void ShowFBButton(bool _show)
    {
        if (fbButton != null) fbButton.SetActive(_show);
    }
}
