/*
 * Popup for the active special offer. Show stores the OfferType and opens the window. OnOpen fills
 * in the prices, amount and discount, and shows coin or gem visuals depending on whether the good
 * is the bank currency. Update refreshes the countdown from SpecialOffers.offertime every half
 * second and closes the window when time runs out. The buy button starts an IAP purchase of the
 * offered good's tag and then closes the window.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Config;
using Mimenia.SDK.Items;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;


public class UISuperOfferInterface : WindowBase
{
    const string locale_key = "offer_left_time";

    [SerializeField]
    private Button buyNowButton;
	[SerializeField]
	private Text timeText;

	[SerializeField]
	private MainSlider slider;
	[SerializeField]
	private Text saleValueText;
	[SerializeField]
	private Text oldPrice;
	[SerializeField]
	private Text newPrice;
	[SerializeField]
	private Text salePercent;

	OfferType myOffer;

	float _tm = -1;
	
	public GameObject[] CoinObjects;
	public GameObject[] GemObjects;

    void BuyDiamondsNow()
	{
		if(myOffer != null && myOffer.myGood != null)
		{
			IAPWrapper.Purchase(myOffer.myGood.tag);
		}
		else
		{
			Debug.LogError("offer is null");
		}
		Close();
	}
	
	/// <summary>
	/// Use this rather than a plain Open, because OnOpen reads myOffer.
	/// </summary>
	public void Show(OfferType pOffer)
	{
		myOffer = pOffer;
		Open();
	}

	public override void OnOpen()
	{

		buyNowButton.onClick.AddListener(BuyDiamondsNow);
		slider.value = -((int)(Clocks.time - SpecialOffers.offertime) / myOffer.offerTime);
		saleValueText.text = myOffer.myGood.amount.ToString();
		oldPrice.text = myOffer.baseGood.price;
		newPrice.text = myOffer.myGood.price;
		salePercent.text = myOffer.sale + "% 优惠";
		foreach (var item in CoinObjects)
		{
			item.SetActive(myOffer.myGood.id != ItemDatabase.instance.bankCurrency.id);
		}
		foreach (var item in GemObjects)
		{
			item.SetActive(myOffer.myGood.id == ItemDatabase.instance.bankCurrency.id);
		}
		base.OnOpen();
	}
	
	public override void OnClose()
	{
		myOffer = null;
		buyNowButton.onClick.RemoveAllListeners();
		UIMainInterface.MainInterface.SpecialOfferButton.GetComponent<EnhancedButton>().Pump();
		base.OnClose();
	}
	
	void Update()
	{
		if(_tm > 0)
		{
			_tm -= Time.deltaTime;
		}
		else
		{
			_tm = 0.5f;
			long leftTime = SpecialOffers.offertime - Clocks.time;
			
			// Clamps to zero so the slider and text show 0 on the final tick.
			if(leftTime <= 0)
			{
				leftTime = 0;
				Close();
			}
			
			slider.SetAnimated((int)leftTime, 0.5f, Easing.easeInOutElastic);
			timeText.text = Language.Get(locale_key,Clocks.SecToTime(leftTime));
		}
	}
}
