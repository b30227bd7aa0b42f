/*
 * Citizen NPC that stays on the map, offers premade quests from its main generator one at a time,
 * and takes the next right after completing one. On stop it clears its target, plays an idle hello
 * and re-raises the quest reminder with true. State changes stop or restart walking and, once the
 * player is loaded, try to take a quest.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntitySanta : EntityCitizen
{
	protected override void Init()
	{
		base.Init();

		IsTemporary = false;
	}

	protected override bool CanTakeQuest()
	{
		if (Quest != null || !Player.Tasks.GotPremade(MainGenerator))
		{ return false; }

		return true;
	}

	protected override void CompleteQuest()
	{
		base.CompleteQuest();
		TakeQuest();
	}

	/// <summary>
	/// Unlike the arrival bookkeeping, the hello and reminder run on every stop, not only after a
	/// walk.
	/// </summary>
	protected override void OnStop(Unit _unit)
	{
		if (isMoving)
		{
			isMoving = false;
			map.IsClickableReset(this);
			onGlobalArrived.Execute(this);
			onArrived.Execute(this);
		}

		Target = null;

		PlayHello((string)unit.appearance.IdleAnimationStates.GetRandom());

		if (Quest != null && onQuestRemind != null && _unit != null)
		{
			onQuestRemind(this, Quest, true);
		}
	}

	protected override void OnAfterStateChanged(EntityState _newState)
	{
		if (ViewObject == null || IsInitializing)
		{ return; }

		if (_newState == EntityState.IDLE)
		{
			DisapplyOnStop();
			MoveStop();

			if (Player.Loaded)
			{
				TakeQuest();
			}
			return;
		}

		StartMoving();

		if (Player.Loaded)
		{
			TakeQuest();
		}
	}
}
