/*
 * Feed-window variant for plants. SetTargets lists the player's entities of the plant's category
 * and recipe tag, with the opened plant first. SetUIInfo offers the required item for a dead
 * plant, treats a plant with a drop as alive, and otherwise opens a progress window. Dropping onto
 * a dead target pays one required item and collects the plant once payment succeeds. The isDead
 * flag set in SetUIInfo links these two steps.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class UIPlantsInterface : UIFeedBase
{
	private bool isDead;
	private int itemGroup;
	
	protected override bool DragHandle(GameObject _object, int _reciepeId)
	{
		HidePanelAndItems();
		EntityPlant plant = CheckPlantTargets(_object);
		// Revival needs a dead plant under the pointer, a panel opened for a dead plant, and a
		// failed collect without payment; otherwise the panel reappears and false is returned.
		if(plant != null && plant.IsDead && isDead && plant.Collect(false) == false)
		{
			var items = new List<Item>();
			items.Add(new Item(plant.ItemRequired, 1));
			Payment.Pay(items, StatisticTag.COMFORTZONE, () => 
			{
				plant.Collect();
			}, 
			null, plant.ViewGameObject );
			Close();
			return true;
		}
		ShowPanel();
		return false;
	}

	protected override void SetTargets( EntityBase _entity )
	{
		List<EntityBase> entities = Player.Current.Entities.GetEntities(_entity.EntityData.Category, 
			_entity.GetData<ComponentJobQueueData>().Settings.RecipeList[0].Item.Data.TagMask);
		// The array is sized before the opened entity is removed: five matches give five slots,
		// the opened plant at index 0 and the other four at 1 to 4.
		targets = new EntityBase[entities.Count];
		entities.Remove(_entity);
		targets[0] = _entity;
        for (int i = 0; i < entities.Count; ++i)
            targets[i + 1] = entities[i];
	}

	private EntityPlant CheckPlantTargets(GameObject _object)
	{
		foreach (EntityBase entity in targets) 
		{
			// Every target is cast to EntityPlant, so the targets must all be plants.
			EntityPlant plant = (EntityPlant)entity;
			if(entity.ViewGameObject == _object)
				return plant;
		}
		return null;
	}
	
	protected override void SetUIInfo( ref FeedUIResult _info )
	{
		itemGroup = target.GetData<ComponentJobQueueData>().Settings.RecipeList[0].Item.Data.TagMask;
		EntityPlant plant = (EntityPlant)target;
		if(plant.IsDead) 
		{
			_info.Receipes = new List<ItemCraftData>(1) {new ItemCraftData(plant.ItemRequired)};
			isDead = true;
		}
		else if(targetJob.GotDrop())
			isDead = false;
		else
		{
			GUIManager.Instance.OpenWindow<UIProgressInterface>(target);
		}
		ShowPanel();
	}

	protected override void InitReciept( List<ItemCraftData> _reciept )
	{
		int i = -1;
        foreach (ItemCraftData itemdata in _reciept) 
		{
			Component obj = RecieptItems.getElement(++i);
			ReceipeItem item = obj.GetComponent<ReceipeItem>();
			// The sprite from GetSawingIcon, when not null, takes priority over the recipe icon.
			Sprite sawingSprite = GetSawingIcon(target);
			// The icon and id come from the recipe's first component if it has any, else from its
			// produced item.
			Sprite itemSprite = itemdata.Components.Count > 0 ? itemdata.Components[0].Data.icon : itemdata.Item.Data.icon;
			int id = itemdata.Components.Count > 0 ? itemdata.Components[0].id : itemdata.Item.id;
			
			item.ActiveBG(true);
			item.Init(sawingSprite ?? itemSprite, target, null, true, id);
		}
	}
}
