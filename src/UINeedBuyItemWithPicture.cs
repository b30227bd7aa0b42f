/*
 * Extends the buy-item window so that, after the base class fills its list, the title and
 * description labels are filled from localized text. Subclasses supply the locale keys by
 * overriding the two hooks below. A label left unassigned is skipped.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;


public class UINeedBuyItemWithPicture : UINeedBuyItem
{
	[SerializeField]
	protected Text titleText;
	[SerializeField]
	protected Text descriptionText;

	protected virtual string LocaleKeyTitle()
	{
		return string.Empty;
	}

	protected virtual string LocaleKeyDescription()
	{
		return string.Empty;
	}

	public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
	{
		base.SetItems(items, pTag, pObj);
		// Runs after the base call, so the labels are written once the items are in place.
		this.SetCurrentTitleAndImage();
	}

	private void SetCurrentTitleAndImage()
	{
		if (titleText != null)
		{
			titleText.text = Language.Get(this.LocaleKeyTitle());
		}
		if (descriptionText != null)
		{
			descriptionText.text = Language.Get(this.LocaleKeyDescription());
		}
	}
}
