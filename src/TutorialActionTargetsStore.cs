/*
 * Saves and restores the owner's entity and UI target lists in five slots. The slots are kept per
 * root stage controller or in one static array that all tutorials share. Begin hooks the root's
 * stop event, removing the handler first so repeated runs don't subscribe twice. Clear nulls a
 * slot. Replace and Add copy the owner's targets into a slot. Load copies a slot back into the
 * owner and refreshes the camera restrictions. Per-root slots are dropped when that root stops,
 * but global slots persist.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionTargetsStore : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Targets/StoreTargets";
	private const int StoreSize = 5;
	
	/// <summary>
	/// The attribute only limits the inspector, and the index must stay below StoreSize.
	/// </summary>
	[Range(0, StoreSize - 1)]
	public int Slot;
	public StoreAction Action;
	public bool UseGlobalStorage;

	public enum StoreAction
	{
		Replace,
		Add,
		Clear,
		Load,
	}

	protected override string Autoname()
	{
		return base.Autoname() + ": " + this.Action + ", Slot " + this.Slot;
	}
	
	protected override void Begin()
	{
		this.Root.OnStopEvent -= this.OnOwnerStopped;
		this.Root.OnStopEvent += this.OnOwnerStopped;
		
		StoredData[] storage;
		if (this.Action == StoreAction.Clear)
		{
			if (!this.UseGlobalStorage)
			{
				if (Store.TryGetValue(this.Root, out storage))
					storage[this.Slot] = null;
			}
			else
			{
				GlobalStore[this.Slot] = null;
			}
		
			this.Complete();
			return;
		}

		if (!this.UseGlobalStorage)
		{
			// The per-root array is created lazily, on the first action that isn't Clear.
			if (!Store.TryGetValue(this.Root, out storage))
			{
				storage = new StoredData[StoreSize];
				Store.Add(this.Root, storage);
			}
		}
		else
		{
			storage = GlobalStore;
		}

		var item = storage[this.Slot];
		// An unused slot gets empty data, so Load from it clears the owner's targets.
		if (item == null)
		{
			item = new StoredData();
			storage[this.Slot] = item;
		}
		
		switch (this.Action)
		{
			case StoreAction.Replace:
				item.Entities.Clear();
				item.UI.Clear();
				// Copies the elements, so later changes to the owner's lists leave the slot
				// unchanged.
				item.Entities.AddRange(this.Owner.Targets);
				item.UI.AddRange(this.Owner.UITargets);
				break;
			
			case StoreAction.Add:
				item.Entities.AddRange(this.Owner.Targets);
				item.UI.AddRange(this.Owner.UITargets);
				break;
			
			case StoreAction.Load:
				this.Owner.Targets.Clear();
				this.Owner.UITargets.Clear();
				this.Owner.Targets.AddRange(item.Entities);
				this.Owner.UITargets.AddRange(item.UI);
				GameCamera.UpdateRestrictions();

				break;
		}
			
		this.Complete();
	}

	private void OnOwnerStopped(ITutorialStageController _tutorialStageController)
	{
		if (!ReferenceEquals(_tutorialStageController, null))
		{
			Store.Remove(_tutorialStageController);
		}
	}

	private class StoredData
	{
		public List<EntityBase> Entities = new List<EntityBase>();
		public List<GameObject> UI = new List<GameObject>();
	}

	private static readonly Dictionary<ITutorialStageController, StoredData[]> Store = new Dictionary<ITutorialStageController, StoredData[]>();
	private static readonly StoredData[] GlobalStore = new StoredData[StoreSize];
}
