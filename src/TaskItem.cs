/*
 * Shows one queue slot in one of two modes. Init with a callback and a price turns it into a
 * purchase button; Init with a sprite shows that icon, or the empty text when the sprite is null.
 */
using System;

using Mimenia.SDK;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TaskItem : GUIItem
{
	[SerializeField]
	public Text emptyText;

	[SerializeField]
	public Text priceText;

	[SerializeField]
	public Image image;

	[SerializeField]
	public  Button OpenClotButton;

	public void Init(Action onClick, int price)
	{
		// Clearing listeners first keeps a reused item from also firing an earlier callback.
		OpenClotButton.onClick.RemoveAllListeners();
		OpenClotButton.onClick.AddListener(delegate
		{
			onClick();
		});
		OpenClotButton.gameObject.SetActive(value: true);
		priceText.text = price.ToString();
		emptyText.enabled = false;
		image.enabled = false;

    }

	public void Init(Sprite currentSprite = null)
	{
		OpenClotButton.gameObject.SetActive(value: false);
		bool empty = currentSprite == null;
		emptyText.enabled = empty;
		image.enabled = !empty;
		if (!empty)
		{
			image.sprite = currentSprite;
		}
	}
}
