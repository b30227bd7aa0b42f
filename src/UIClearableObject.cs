/*
 * Feed window for clearing an EntityClearable. Dragging a recipe starts clearing, and dragging
 * over the object's items wears them down. Releasing the drag ends the attempt, and the window
 * closes once a clear succeeds.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;

public class UIClearableObject : UIFeedBase
{
	protected override void SetTargets(EntityBase _entity)
	{
		var entity = _entity as EntityClearable;
		if(entity != null)
		{
			this.targets = new EntityBase[] { entity };
			entity.OnClearEnd += OnCleared;
		}
		else
		{
			this.targets = null;
		}
	}

	public override void OnClose()
	{
		base.OnClose();
		var entity = target as EntityClearable;
		if (entity != null)
		{
			entity.OnClearEnd -= OnCleared;
		}
	}

	private void OnCleared(bool _b)
	{
		if (_b)
		{
			// Target is cleared first, so closing does not act on the destroyed entity.
			target = null;
			Close();
		}
	}

	protected override void ReciepeDragStart(int _reciepeId)
	{
		base.ReciepeDragStart(_reciepeId);
		EntityClearable obj = (EntityClearable)target;
		obj.ClearingBegin();
		HidePanelAndItems();
	}

	protected override void ReciepeDragEnd()
	{
		base.ReciepeDragEnd();
		ShowPanel();
		EntityClearable obj = (EntityClearable)target;
		if (obj != null)
		{
			obj.ClearingEnd();
		}
	}

	protected override bool DragHandle(GameObject _mouseObject, int _reciepeId)
	{
		var item = _mouseObject.GetComponent<ClearableObjectItem>();
		if (item != null && item.State < ClearableObjectItem.ClearState.ClearingEnd)
		{
			// Items belonging to another clearable entity are ignored.
			if (target != item.Owner.Owner)
			{
				return false;
			}

			// Life drops by DamagePerSecond per second of hovering. At 1 damage per second, an
			// item starting at 1 reaches ClearingEnd after about one second.
			item.Life -= item.DamagePerSecond * Time.deltaTime;
			item.State = item.Life <= 0
				? ClearableObjectItem.ClearState.ClearingEnd
				: ClearableObjectItem.ClearState.Clearing;
			return true;
		}
		return false;
	}

	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		_info.HarvestSprite = targetJob.Settings.CollectorImage;
		ShowPanel();
	}
}
