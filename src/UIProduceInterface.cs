/*
 * Feed-window variant for producers that picks a mode from the opened entity: Timer while it
 * works, Collect when ready, BeginJob when idle. A house in BeginJob starts its job at once and
 * gets no targets. Collect and BeginJob gather same-category entities as drag targets, with the
 * opened one first. SetUIInfo fills the panel for the current mode. DragHandle collects from, or
 * starts a job on, each entity the pointer reaches and records it so it is handled only once.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class UIProduceInterface : UIFeedBase
{
	private Mode mode;
	protected ItemData producing;

	protected override void SetTargets( EntityBase _entity )
	{
		var producer = (EntityProducer)_entity;
		if(producer.IsWorking())
			mode = Mode.Timer;
		else
			mode = producer.IsReady() ? Mode.Collect : Mode.BeginJob;
		
		if(mode == Mode.BeginJob && _entity.EntityData.Category == EntityCategory.House)
		{
			(_entity as EntityHouse).StartJob();
			targets = null;
		}
		else
		{
			List<EntityBase> entities;
			switch(mode)
			{
				case Mode.Collect:
					Sprite collectorImage = _entity.GetSettings<ComponentJobQueueSettings>().CollectorImage;
					entities = _entity.Player.Entities.GetEntities(_entity.EntityData.Category);
					
					// Walking backwards keeps indices valid while dropping entities whose
					// collector image differs, so only producers sharing the opened one's image
					// can be collected together.
					for(int i = entities.Count - 1; i >= 0; i--)
					{
						ComponentJobQueueSettings settings = entities[i].GetSettings<ComponentJobQueueSettings>();
						if(settings == null || settings.CollectorImage != collectorImage)
							entities.RemoveAt(i);
					}
					break;
					
				case Mode.BeginJob:
					entities = _entity.Player.Entities.GetEntities(_entity.EntityData.Category);
					break;
					
				default:
					// Timer mode sets only target and leaves targets unchanged.
					target = _entity;
					return;
			}
			
			// Закидываем target на первое место в списке, если он там не находится
			entities.Remove(_entity);
			entities.Insert(0, _entity);
			
			targets = entities.ToArray();
		}
	}
	
	protected override void SetUIInfo( ref FeedUIResult _info )
	{
		switch(mode)
		{
			case Mode.Timer:
				_info.ProgressbarTarget = targetJob;
				break;
			
			case Mode.Collect:
				_info.HarvestSprite = targetJob.Settings.CollectorImage;
				break;

			case Mode.BeginJob:
				List<ItemCraftData> recipes = targetJob.Settings.RecipeList;
				if(recipes.Count > 0)
				{
					_info.Receipes = recipes;
					// The first recipe becomes the default product until a drag picks another.
					producing = recipes[0].Item.Data;
				}
				break;
		}
		
		ShowPanel();
	}

	protected override bool DragHandle( GameObject _mouseObject, int _reciepeId )
	{
		EntityView view = _mouseObject.GetComponent<EntityView>();
		// producing is taken from the dragged recipe id before any check, so it changes even when
		// the drop is rejected.
		producing = ItemDatabase.instance[_reciepeId];
		
		if(view == null)
			return false;

		var entity = view.Entity as EntityProducer;
		if(entity == null || targets.IndexOf(entity) < 0)
			return false;

		if(IsInCollectedItem(entity))
			return false;

		// On a farm, another entity is accepted only after at least one has been handled, so the
		// drag must begin on the opened entity.
		if(target.EntityData.Category == EntityCategory.Farm && entity != target && CollectedItem.Count == 0)
			return false;

		switch(mode)
		{
			case Mode.Collect:
				if(entity.IsReady())
				{
					// In Collect mode the entity is recorded only if TryCollect succeeds.
					if(entity.TryCollect())
					{
						HidePanelAndItems();
						AddInCollectedItem(entity);
						return true;
					}
				}
				break;
			
			case Mode.BeginJob:
				if(entity.IsIdle())
				{
					HidePanelAndItems();
					entity.StartJob(producing);
					AddInCollectedItem(entity);
					return true;
				}
				break;
		}
		return false;
	}
	
	public enum Mode
	{
		Timer,
		Collect,
		BeginJob
	}
} 
