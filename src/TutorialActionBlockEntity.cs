/*
 * Changes clickability of the owner's entity targets on behalf of Root and remembers every touched
 * ComponentMapObjectData in a static list per stage controller. When that controller raises
 * OnStopEvent, OnStop resets each remembered entry for it and drops its list, so the changes last
 * only until the stage stops.
 */
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionBlockEntity : TutorialAction
{
	public const string Name = "Entities/Block";

	private static Dictionary<ITutorialStageController, List<ComponentMapObjectData>> Maps = new Dictionary<ITutorialStageController, List<ComponentMapObjectData>>();

	public TutorialActionBlockEntity.Mode BlockMode;

	public TutorialActionBlockEntity()
	{
	}

	protected override void Begin()
	{
		// Removing before adding keeps one OnStop subscription per controller even when several of
		// these actions run in the same stage.
		Root.OnStopEvent -= OnStop;
		Root.OnStopEvent += OnStop;
		List<ComponentMapObjectData> orNew = Maps.GetOrNew<ITutorialStageController, List<ComponentMapObjectData>>(Root);
		foreach (EntityBase item in (IEnumerable<EntityBase>)this.Owner.Targets)
		{
			ComponentMapObjectData data = item.GetData<ComponentMapObjectData>();
			if (data == null)
			{
				continue;
			}
			// Recorded in every mode, Clear included, so the reset at stop covers everything
			// touched.
			orNew.Add(data);
			switch (this.BlockMode)
			{
			case TutorialActionBlockEntity.Mode.Block:
			{
				data.IsClickableSet((UnityEngine.Object)Root, false, 25);
				break;
			}
			case TutorialActionBlockEntity.Mode.Unblock:
			{
				data.IsClickableSet((UnityEngine.Object)Root, true, 25);
				break;
			}
			case TutorialActionBlockEntity.Mode.Clear:
			{
				data.IsClickableReset((UnityEngine.Object)Root);
				break;
			}
			}
		}
		this.Complete();
	}

	private static void OnStop(ITutorialStageController _tutorialStageController)
	{
		_tutorialStageController.OnStopEvent -= OnStop;
		if (Maps.TryGetValue(_tutorialStageController, out List<ComponentMapObjectData> orDefault) && orDefault != null)
		{
			foreach (ComponentMapObjectData item in orDefault)
			{
				item.IsClickableReset((UnityEngine.Object)_tutorialStageController);
			}
			Maps.Remove(_tutorialStageController);
		}
	}

	public enum Mode
	{
		Block,
		Unblock,
		Clear
	}
}
