/*
 * Gift window: the static Show gets the window from GUIManager, opens it and then stores the given
 * list in gifts.
 */
using System.Collections.Generic;

using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

using UnityEngine;

public class UIGiftInterface : WindowBase
{
	[SerializeField]
	private Animator giftAnim;

	[SerializeField]
	private GUIList items;

	protected IList<Item> gifts;

	private void Set(IList<Item> gifts)
	{
		Open();
		this.gifts = gifts;
	}

	public static void Show(IList<Item> gifts)
	{
		GUIManager.Instance.GetWindow<UIGiftInterface>().Set(gifts);
	}
}
