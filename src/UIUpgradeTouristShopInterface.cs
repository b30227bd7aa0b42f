/*
 * Window for upgrading a tourist shop, with buttons for tourists, coins, experience and service
 * time plus a close button. Awake attaches each button to its handler before the base Awake runs.
 */
using UnityEngine;
using Mimenia.SDK.GUI;
using UI = UnityEngine.UI;

public class UIUpgradeTouristShopInterface : WindowBase
{
    [SerializeField]
    UI.Button closeButton;

    [SerializeField]
    UI.Button touristButton;

    [SerializeField]
    UI.Button coinsButton;

    [SerializeField]
    UI.Button expirienceButton;

    [SerializeField]
    UI.Button serviceTimeButton;

    protected override void Awake()
    {
        // These listeners are added once in Awake, not on each open, so they stay attached across
        // openings.
        closeButton.onClick.AddListener(CloseWindow);
        touristButton.onClick.AddListener(AddTourist);
        coinsButton.onClick.AddListener(AddCoins);
        expirienceButton.onClick.AddListener(AddExpirience);
        serviceTimeButton.onClick.AddListener(ReduceServiceTime);
        base.Awake();
    }

    private void CloseWindow()
    {
        Close();
    }

    private void AddTourist()
    {

    }

    private void AddCoins()
    {

    }

    private void AddExpirience()
    {

    }

    private void ReduceServiceTime()
    {

    }
}
