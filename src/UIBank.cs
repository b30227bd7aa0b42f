/*
 * A two-tab bank window that lists coin or gem bundles. The static ShowGem and ShowCoin store a
 * statistic tag, activate the shared instance, fill the chosen tab and open the window through
 * GUIManager, so Awake must already have set instance. Each tab switch filters BankBundles by
 * page, hides both lists, shows one and fills it row by row in a coroutine. Button listeners are
 * added in OnOpen and removed in OnClose.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Plugins;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIBank : WindowBase {
	[SerializeField]Button closeButton, coinTabButton, gemTabButton;
	[SerializeField]GUIList gemsItems,coinsItems;
	[SerializeField]Sprite[] typeSprite;
	[SerializeField]Text titleText;
	[SerializeField]Sprite[] coinImageSprites;
	[SerializeField]Sprite[] gemImageSprites;
	[SerializeField]GameObject[] badges;

	public static UIBank instance;

	private const string coinLocaleKey = "buy_coin";
	private const string gemLocaleKey = "buy_gem";
	private const string goodsLocaleKey = "buy_goods";

	public static Mimenia.SDK.Plugins.StatisticTag statisticTag;

	/// <summary>
	/// Row i gets bundle i, and the sprite arrays are indexed by that position and badges by
	/// showBanner, so they must be at least that long. The waits share about 0.01 s, e.g. 4 bundles
	/// wait 0.0025 s each, though each wait lasts at least one frame.
	/// </summary>
	IEnumerator LoadItemCoroutine(GUIList items, System.Collections.Generic.List<VirtualGood> bundles){
		for (int i = 0; i < bundles.Count; i++) {
			var bankItem = (BankItem)items.getElement(i);
			bankItem.transform.localPosition = bankItem.transform.localPosition;
			// Picks typeSprite entry 1 for gems and 0 for every other type.
			var currType = bundles[i].type == VirtualGood.Type.Gems ? 1:0;
			var img = bundles[i].type == VirtualGood.Type.Gems ? gemImageSprites [i] : coinImageSprites [i];
			int j = i;
			bankItem.Init (i,bundles[j],typeSprite[currType],img,badges[bundles[i].showBanner],bundles[i].price, bundles[i].amount);
			yield return new WaitForSeconds (0.01f/bundles.Count);
		}
		StopAllCoroutines ();
	}

	void LoadItems (GUIList items, string page) {
		var bundles = BankBundles.list.FindAll(vg => vg.page.Equals(page));
		// Ends any fill still running for the other tab before the lists are switched.
		StopAllCoroutines ();

		gemsItems.gameObject.SetActive (false);
		coinsItems.gameObject.SetActive(false);
	
		items.gameObject.SetActive(true);
		StartCoroutine (LoadItemCoroutine (items, bundles));

	}

	public void ShowCoinItems(){
		coinTabButton.GetComponent<Animator> ().SetTrigger("Normal");
		gemTabButton.GetComponent<Animator> ().SetTrigger("Pressed");
		LoadItems (coinsItems, "coins");
		titleText.text = Language.Get (coinLocaleKey);
	}

	public void ShowGemItems(){
		coinTabButton.GetComponent<Animator> ().SetTrigger("Pressed");
		gemTabButton.GetComponent<Animator> ().SetTrigger("Normal");
		LoadItems (gemsItems, "gems");
		titleText.text = Language.Get (gemLocaleKey);
	}

	protected override void Awake ()
	{
		instance = this;
		base.Awake ();
	}

	public override void OnOpen ()
	{
		// OnClose clears these, so reopening does not stack duplicate handlers.
		closeButton.onClick.AddListener (()=>{ Close(); });
		coinTabButton.onClick.AddListener (ShowCoinItems);
		gemTabButton.onClick.AddListener (ShowGemItems);
	}

	public override void OnClose ()
	{
		closeButton.onClick.RemoveAllListeners ();
		coinTabButton.onClick.RemoveAllListeners ();
		gemTabButton.onClick.RemoveAllListeners ();
	}

	public static void ShowGem(StatisticTag pStatisticTag){
		statisticTag = pStatisticTag;
		instance.gameObject.SetActive (true);
		instance.ShowGemItems ();
		GUIManager.Instance.GetWindow<UIBank> ().Open ();
	}

	public static void ShowCoin(StatisticTag pStatisticTag){
		statisticTag = pStatisticTag;
		instance.gameObject.SetActive (true);
		instance.ShowCoinItems ();
		GUIManager.Instance.GetWindow<UIBank> ().Open ();
	}
}
