/*
 * Shows a confirmation window that lists required items under a localized title and question. Show
 * fetches the window, and Set opens it, stores the items and callback, and fills the list. Button
 * listeners are added on each open and removed on close. Pressing upgrade runs the stored
 * callback, if there is one, and then Upgrade, which closes the window.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIRepairBoatInterface : WindowBase
{
	[SerializeField] protected Button closeButton;
	[SerializeField] protected Button upgradeButton;
	[SerializeField] protected GUIList needsPrefab;
	[SerializeField] protected Text questionText, titleText;
	
	protected IList<Item> needs;
    
	private System.Action onUpgrade;
	
	public virtual void Upgrade()
	{
		Close();
	}
	
	protected void Init()
	{
		int index = 0;
		foreach (Item need in needs) 
		{
			(needsPrefab.getElement(index) as ItemPrefab).Init(need);			
			++index;
		}
	}

	public void Set(IList<Item> needs, System.Action onUpgrade, int currentLevelBoat = -1)
	{
		Open();
		this.needs = needs;
		this.onUpgrade = onUpgrade;
		Init();
		
		questionText.text = Language.Get("repair_boat_question");
		titleText.text = Language.Get("repair_boat_title");
	}

	private void Set(IList<Item> needs, System.Action onUpgrade, string title, string question)
	{
		Open();
		this.needs = needs;
		this.onUpgrade = onUpgrade;
		Init();

		// In this overload title and question are locale keys, resolved through Language.Get.
		questionText.text = Language.Get(question);
		titleText.text = Language.Get(title);
	}
	
	public override void OnOpen()
	{
        closeButton.onClick.AddListener(() =>
        {
            Close();
        });
		
		upgradeButton.onClick.AddListener(() =>
		{
			if(onUpgrade != null)
				onUpgrade();
			Upgrade();
		});
	}
	
	public override void OnClose()
	{
		// Clearing all listeners on close stops the handlers added in OnOpen from piling up across
		// openings.
		closeButton.onClick.RemoveAllListeners();
		upgradeButton.onClick.RemoveAllListeners();
		needsPrefab.Clear();
	}
	
	public static void Show(IList<Item> items, System.Action onUpgrade)
	{
		GUIManager.Instance.GetWindow<UIRepairBoatInterface>().Set(items, onUpgrade);
	}

	public static void Show(IList<Item> items, System.Action onUpgrade, string title, string question)
	{
		GUIManager.Instance.GetWindow<UIRepairBoatInterface>().Set(items, onUpgrade, title, question);
	}
}
