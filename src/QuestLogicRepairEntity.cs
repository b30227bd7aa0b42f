/*
 * Completes when a particular scene entity, which must implement IUnlockable, is repaired.
 * InitObjectives resolves Target to the existing entity and abandons the quest with a warning if
 * it is absent or not IUnlockable. OnStart then completes at once or subscribes either to the
 * box-open event, when waitForBoxOpen is set on an EntityRepairable, or to OnRepaired, and OnEnd
 * detaches both.
 */
using Mimenia.SDK;
using UnityEngine;
using static EntityDatabase;

public class QuestLogicRepairEntity : QuestLogic
{
	public const string Name = "Quests/RepairEntity";
	public const string Description = "Восстановить сущность, имеющую интерфейс EntityDatabase.IUnlockable";

	public EntityData Target;
	/// <summary>
	/// ждём ли мы открытия (может быть, нажатия на кнопку) с первоначальным вызовом (для вызова через уникальное ремонтирующееся событие)
	/// </summary>
	[SerializeField]
	private bool	waitForBoxOpen	= false;

	protected override string		Autoname()				{ return base.Autoname() + (Target == null ? string.Empty : (": " + Target.name)); }

	/// <summary>
	/// Set by InitObjectives, which has to run before OnStart, GetObjectivesInfo or Show
	/// dereference it.
	/// </summary>
	IUnlockable ExistingTarget;
	System.Action boxOpenHandler;

	public override void		InitObjectives(bool _forced = false)
	{
		base.InitObjectives(_forced);
		var existingEntity = Player.Current.Entities.GetEntity(Target);
		ExistingTarget = existingEntity as IUnlockable;
		if (ExistingTarget == null)
		{
			if (existingEntity == null)
				Debug.LogWarning("Entity " + Target.name + " not found in scene!");
			else
				Debug.LogWarning("Entity " + Target.name + " does not implement interface EntityDatabase.IUnlockable");
			Abandon();
		}
	}

	public override string		GetObjectivesCorrect()
	{
		if (Target == null)
			return "Target is not specified";
		// Returns an error text, or null when Target is set and its behaviour type implements
		// IUnlockable.
		if (!typeof(IUnlockable).IsAssignableFrom(Target.GetBehaviour()))
			return "Target does not implement interface EntityDatabase.IUnlockable";
		return null;
	}

	protected override void		OnStart()
	{
		if (ExistingTarget.IsRepaired)
		{
			Complete();
		}
		else if (waitForBoxOpen && ExistingTarget is EntityRepairable)
		{
			// The box-open handler completes through CheckRepaired without checking repair state;
			// keeping the delegate lets OnEnd remove the same instance.
			boxOpenHandler = delegate { CheckRepaired(ExistingTarget); };
			((EntityRepairable)ExistingTarget).OnBoxOpen += boxOpenHandler;
		}
		else
		{
			ExistingTarget.OnRepaired += CheckRepaired;
		}
	}
	protected override void		OnEnd()
	{
		// OnRepaired is removed whichever branch subscribed.
		ExistingTarget.OnRepaired -= CheckRepaired;
		if (boxOpenHandler != null && ExistingTarget is EntityRepairable)
			((EntityRepairable)ExistingTarget).OnBoxOpen -= boxOpenHandler;
	}

	void					CheckRepaired(IUnlockable _item)
	{
		Complete();
	}

	public override QuestActions.Objective		GetObjectivesInfo()
	{
		return new QuestActions.Objective(
			this,
			Language.Get("QuestRepairEntity", Target.name.CapitalLocalize()),
			null,
				Target.icon,
			ExistingTarget.IsRepaired
			);
	}

	public override void	Show()
	{
		ShowObject(ExistingTarget as Mimenia.SDK.Entities.EntityBase, false);
	}
}
