/*
 * Sets up a pet entity whose repair is a production job. Finishing the job shows a ribbon on the
 * view and marks the pet repaired. Clicking the map object leads through area unlocking and level
 * checks to a taming window that calls TryRepair.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using System;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueueData))]
public class EntityPet : EntityRepairable
{
    public override event Action OnFinalClick;

	protected override void Init()
	{
		Job = GetData<ComponentJobQueueData>();
		if(Job != null)
		{
			Job.OnProduceFinish += (_data, _job) => {
				if(ViewObject != null)
				{
					TentGenerator generator = ViewObject.GetComponent<TentGenerator>();
					if(generator != null)
						generator.RibbonVisible = true;
				}
				
				IsRepaired = true;
			};
			// Uses the recipe keyed by the experience id if there is one, otherwise the first
			// recipe.
			RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? Job.Settings.RecipeList.First();
		}
		Map = GetData<ComponentMapObjectData>();
		if(Map != null)
		{
            Map.IsDraggable = false;
            Map.IsClickableSet(this, true, 2);
            
			Map.OnSelectFirst += (_b) => {
				if(!_b || RepairInfo == null)
					return true; 
				
				// While repairing, a click with a drop ready claims it, disables clicking, marks
				// the pet repaired and raises OnFinalClick; with no drop yet, it opens the
				// progress window.
				if(IsRepairing)
				{
					if (Job.GotDrop())
					{
                        Map.IsClickableSet(this, false, 200);
                        Job.ClaimDropAll();
						isRepaired = true;
                        OnFinalClick.Execute();
                    }
					else
						WindowBase.Open<UIProgressInterface>().Open(this);
					return false;
				}

				if(isRepaired)
					return false;

				Area = AreaManager.FindArea(ViewObjectPosition);
				if(Area == null)
					return false;

				// The required level is the higher of the area's level and the recipe's level.
				int lv = Mathf.Max(Area.Level, RepairInfo.Level);

				if(!Area.Unlocked)
				{
					if(Area.IsClickable)
					{
						AreaManager.instance.Activate(Area.Index);

						GUIManager.Instance.OnAreaSelect(Area);

						if(Player.level < lv)
							SoaringText.instance.Init(lv, 1);
					}
					return true;
				}

				IPet pet = ViewObject.GetComponent<IPet>();

				if(Player.level < lv)
					SoaringText.instance.Init(lv, 1);
				else
					WindowBase.Open<UITamePets>().Init(pet.Image, pet.Name, RepairInfo.Components, () => TryRepair(true), null);

				return true;
			};
		}
	}
}
