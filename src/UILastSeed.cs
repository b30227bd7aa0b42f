using System;
using System.Collections.Generic;

using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

using UnityEngine;
using UnityEngine.UI;

public partial class UILastSeed : WindowBase
{
	[SerializeField]
	private Button okButton;

	[SerializeField]
	private Button noButton;

	[SerializeField]
	private GUIList items;

	/// <summary>
	/// Removes both button listeners on close, so every open starts with no handlers attached.
	/// </summary>
	public override void OnClose()
	{
		noButton.onClick.RemoveAllListeners();
		okButton.onClick.RemoveAllListeners();
	}

	public override void OnOpen()
	{
		// The no button always closes the window. Set receives both callbacks and the list of
		// items.
		noButton.onClick.AddListener(Close);
	}

	/// <summary>
	/// Opens the window with the last items; OK closes it and runs ok, No closes it and runs no.
	/// </summary>
	private void Set(Action ok, Action no, List<Item> last)
	{
		Open();
		items.Clear();
		for (int i = 0; i < last.Count; i++)
			((ItemPrefab)items.getElement(i)).Init(last[i].id, last[i].Count.ToString());
		okButton.onClick.AddListener(() => { Close(); ok.Execute(); });
		noButton.onClick.AddListener(() => no.Execute());
	}

	public static void Show(System.Action ok, System.Action no, List<Item> last)
	{
		GUIManager.Instance.GetWindow<UILastSeed>().Set(ok, no, last);
	}
}
