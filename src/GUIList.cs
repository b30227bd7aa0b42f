/*
 * Pools GUIItem copies of a prefab under this transform, reusing hidden entries before creating
 * new ones. RefreshList and Clear show the first N entries and hide the rest. GetItem and
 * getElement fetch or create single entries, and enumeration yields only active entries. No code
 * here removes entries, so the list only grows and each entry's index stays equal to its position
 * in entries.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine;


public class GUIList : MonoBehaviour, IEnumerable<GUIItem>  {

	[SerializeField]
	private Transform prefab;
	public List<GUIItem> entries = new List<GUIItem>();
	public Transform grid;

	public GUIItem this[int index] { get { return entries[index]; } }

	public int count { get { return entries.Count; } }


	/// <summary>
	/// Example: with 3 entries and amount 5, all 3 are shown, then 2 new active entries are
	/// created.
	/// </summary>
	public void RefreshList(int amount){
		ActivateAvailableObjects (amount);
		if (entries.Count < amount) {
			int restToAdd = amount-entries.Count;
			for(int i=0;i<restToAdd;i++)
				AddItemObject();
		}
	}

	/// <summary>
	/// Clamps amount to the existing count, shows entries below it and hides the rest; only the
	/// hide loop checks for null.
	/// </summary>
	void ActivateAvailableObjects(int amount){
		if (entries.Count < amount)
			amount = entries.Count;
		for (int i = 0; i < amount; i++)
			entries[i].gameObject.SetActive(true);
		for (int i = amount; i < entries.Count; i++)
			if (entries[i] != null)
				entries[i].gameObject.SetActive(false);
	}

	GUIItem AddItemObject(bool gameObjActive = true){
		Transform item = Instantiate(prefab);
		item.SetParent(transform);
		item.localScale = Vector3.one;
		item.localPosition = Vector3.zero;
		var entry = item.gameObject.GetComponent<GUIItem>();
		// Set before Add, so index equals the entry's position in entries.
		entry.index = entries.Count;
		entry.gameObject.SetActive(gameObjActive);
		entries.Add(entry);
		return entry;
	}

	public GUIItem GetItem(Predicate<GUIItem> _customCondition = null, bool _createIfNotExists = true)
	{
		// Without a condition, the first hidden entry is reused; a custom condition may also match
		// an already active entry.
		GUIItem entry = _customCondition != null ? entries.Find(_customCondition) : entries.Find(e => !e.gameObject.activeSelf); 
			
		if (entry == null)
		{
			if (_createIfNotExists) entry = AddItemObject();
		}
		else {
			// Moves a reused entry to the last sibling, where a newly created entry would also end
			// up.
			entry.transform.SetSiblingIndex(entry.transform.parent.childCount - 1);
			entry.gameObject.SetActive(true);
		}

		return  entry;
	}

	public T GetItem<T>(Predicate<GUIItem> _customCondition = null, bool _createIfNotExists = true) where T: GUIItem
	{
		return (T)GetItem(_customCondition, _createIfNotExists);
	}

	public GUIItem getHiddenElement(int pNo, bool gameObjActive=true){
		GUIItem ent =  entries[pNo];
		ent.gameObject.SetActive(gameObjActive);
		return ent;
	}

	public GUIItem getElement(int pNo,bool gameObjActive = true){
		if (entries.Count > pNo)
			return getHiddenElement (pNo, gameObjActive);
		else {
			// Any pNo at or past the count creates exactly one entry, so its index may differ from
			// pNo.
			return AddItemObject(gameObjActive);
		}
	}

	public void Clear(int amount = 0){

		// With the default amount of 0, every entry is hidden.
		if (amount > 0 & entries.Count <= 0) {
			amount = 0;
		}
		ActivateAvailableObjects (amount);


	}

	public IEnumerator<GUIItem> GetEnumerator() 
	{
		if(entries.Count == 0) yield break;
		for(int i=0;i<entries.Count;i++)
		{
			if (entries[i].gameObject.activeSelf)
				yield return entries[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator() 
	{
		return GetEnumerator();
	}

}
