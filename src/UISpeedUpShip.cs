using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The time until the port's ship is back, with a button that brings it back at once for gems.
/// </summary>
public class UISpeedUpShip : WindowBase
{
    [SerializeField] private Text timeText;
    [SerializeField] private Text priceText;
    [SerializeField] private Button speedUpButton;
    [SerializeField] private Button closeButton;

    private EntityPort port;

    private int Price
    {
        get { return GamePricing.SpeedUpPrice((long)port.SecondsTillArrival); }
    }

    protected override void Awake()
    {
        base.Awake();
        speedUpButton.onClick.AddListener(SpeedUp);
        closeButton.onClick.AddListener(Close);
    }

    /// <summary>
    /// Opens only while the ship is away.
    /// </summary>
    protected override bool TryOpen()
    {
        port = Player.Current.Entities.GetEntity<EntityPort>();
        return port != null && port.SecondsTillArrival > 0;
    }

    public override void OnOpen()
    {
        base.OnOpen();
        Refresh();
    }

    private void Update()
    {
        if (IsOpened)
            Refresh();
    }

    /// <summary>
    /// The window closes by itself when the ship is back.
    /// </summary>
    private void Refresh()
    {
        int left = port.SecondsTillArrival;
        if (left <= 0)
        {
            Close();
            return;
        }
        timeText.text = Clocks.SecToTime((long)left);
        priceText.text = Price.ToString();
    }

    private void SpeedUp()
    {
        EntityPort target = port;
        Payment.Pay(new Item(Player.Current.Items.Gems.id, Price), StatisticTag.SPEED_UP, () =>
        {
            target.SpeedUp();
            Close();
        }, null, gameObject);
    }
}
