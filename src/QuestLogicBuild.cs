/*
 * Tracks an objective of owning a number of buildings, picked either by one entity definition or
 * by category. OnQuestBegin fixes the target count and subscribes to the global builder-confirm,
 * built and clear-end events. Each event leads to CheckComplete(EntityData), which recounts with
 * GetProgress and fires Complete and the progress callback when the entity matches the selection.
 * OnOwnerEnd removes the same handlers, and only Count is persisted.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

public class QuestLogicBuild : QuestLogic
{
	public enum Kind
	{
		ByKind,
		ByCategory,
	}
	public const string Name = "Quests/Build";
	public const string Description = "Построить указанное количество зданий.";

	[Tooltip("Тип выбора")]
	public Kind		SelectionType;

	public EntityData	Data;

	public EntityCategory	Category;

	[Tooltip("Требуемое количество сущностей. Если ввести отрицательное число, то заданием будет построить ЕЩЁ указанное число сущностей. Т.е. -1 - это построить 1 новое здание.")]
	public int				Count = 1;

	[Tooltip("Автоматически ускорять при постройке")]
	public bool				AutomaticSpeedUp;

	[Tooltip("Вкючать ли незавершенные строения в расчет")]
	public bool				IncludeIncomplete;

	protected override string	Autoname()	{ return "Build: " + GetObjectiveName(); }

	protected override void		OnQuestBegin()
	{
		base.OnQuestBegin();
		// A negative Count means "this many more": with 3 matching buildings and Count = -2, Count
		// becomes 3 - (-2) = 5, and that absolute value is what Serialize stores.
		if (Count < 0)
			Count = GetProgress() - Count;
		// Confirm gets two handlers, one for the completion check and one for the optional
		// speed-up; all four subscriptions are removed in OnOwnerEnd.
		EntityBuilder.OnGlobalConfirm	+= CheckComplete;
		EntityBuilder.OnGlobalConfirm	+= TrySpeedUp;
		EntityBuilder.OnGlobalBuilt		+= CheckComplete;
		EntityClearable.OnGlobalClearEnd+= ClearedEntity;
	}

	private void TrySpeedUp(EntityBuilder _entityBuilder, bool _b)
	{
		var data = _entityBuilder.Entity;
		// Same selection test as CheckComplete(EntityData): a category match in ByCategory mode,
		// reference equality with Data in ByKind mode; && binds tighter than ||, so each mode
		// pairs with its own condition.
		if (SelectionType == Kind.ByCategory && data.Category == Category || SelectionType == Kind.ByKind && data == Data)
			if (AutomaticSpeedUp)
			{
				// Finishes the builder's pending job at once, but only when the job queue reports
				// one.
				Mimenia.SDK.Entities.ComponentJobQueueData job = _entityBuilder.GetData<Mimenia.SDK.Entities.ComponentJobQueueData>();
				if (job.GotJob())
					job.DoCurrentJob();
			}
	}

	protected override void		OnStart()
	{
		// Covers the case where enough buildings already exist at start, since no event would
		// arrive to complete the quest.
		if (GetProgress() >= Count)
			Complete();
	}

	protected override void		OnOwnerEnd()
	{
		EntityBuilder.OnGlobalConfirm	-= CheckComplete;
		EntityBuilder.OnGlobalBuilt		-= CheckComplete;
		EntityBuilder.OnGlobalConfirm	-= TrySpeedUp;
		EntityClearable.OnGlobalClearEnd-= ClearedEntity;
	}

	/// <summary>
	/// Overloads adapt the global event signatures to the shared EntityData check; the boolean
	/// argument is ignored.
	/// </summary>
	void	CheckComplete(Mimenia.SDK.Entities.EntityBase _entityBase, bool _b)	{ CheckComplete(_entityBase.EntityData); }
	void	CheckComplete(EntityBuilder _entityBuilder, bool _b)				{ CheckComplete(_entityBuilder.Entity); }
	void	ClearedEntity(EntityClearable _entityClearable, bool _b)
	{
		// Only a clear-end that reports true triggers a recount.
		if( _b )
			CheckComplete(_entityClearable.EntityData);
	}
	void	CheckComplete(EntityData _data)
	{
		if (SelectionType == Kind.ByCategory && _data.Category == Category || SelectionType == Kind.ByKind && _data == Data)
		{
			// Progress is recounted from the player's entities rather than incremented, and the
			// progress callback fires on every matching event, complete or not.
			if (GetProgress() >= Count)
				Complete();
			if (onProgressUpdate != null)
				onProgressUpdate();
		}
	}

	public override QuestActions.Objective	GetObjectivesInfo()
	{
		// The icon comes from the category settings in ByCategory mode, otherwise from Data, or
		// none when Data is unset.
		return new QuestActions.Objective(
			this,
			Language.Get("QuestBuild") + ": " + GetObjectiveName().CapitalLocalize(),
			Language.Get(GetObjectiveName() + "_info"),
			SelectionType == Kind.ByCategory ? EntityDatabase.instance.GetSettings(Category).Icon : Data != null ? Data.icon : null,
			GetProgress(),
			Count);
	}

	public override void	Show()
	{
		// Looks for matching builders or clearables; with none, the shop opens for the kind or
		// category, otherwise the camera shows the nearest one.
		if (SelectionType == Kind.ByKind)
		{
			List<EntityBase> entities = Player.Current.Entities.GetEntities(
				(e) =>
				{
				return e.EntityData == Data && (e is EntityBuilder || e is EntityClearable);
				});
			if (entities.Count == 0)
			{
				ShopWindow.Show(Data);
				return;
			}
			ShowObject(GameCamera.instance.FindNearest(entities), false);
			return;
		}
		else
		{
			List<EntityBase> entities = Player.Current.Entities.GetEntities(
				(e) =>
				{
				return e.EntityData.Category == Category && (e is EntityBuilder || e is EntityClearable);
				});
			if (entities.Count == 0)
			{
				ShopWindow.Show(Category);
				return;
			}
			ShowObject(GameCamera.instance.FindNearest(entities), false);
		}
	}

	public virtual int	GetProgress()
	{
		// Clearables are always dropped and builders too unless IncludeIncomplete; e.g. two other
		// matching entities plus one EntityBuilder count 2, or 3 with IncludeIncomplete.
		List<EntityBase> entities = SelectionType == Kind.ByCategory ? Player.Current.Entities.GetEntities(Category) : Player.Current.Entities.GetEntities(Data);
		entities.RemoveAll((t) => t is EntityClearable);
		if (!IncludeIncomplete)
			entities.RemoveAll((t) => t is EntityBuilder);
		return entities.Count;
	}

	/// <summary>
	/// Feeds the autoname, the objective title and the localization key of its info text.
	/// </summary>
	string	GetObjectiveName()		{ return SelectionType == Kind.ByCategory ? Category.ToString() : (Data != null ? Data.name : "null"); }

	public override JsonObject	Serialize()
	{
		JsonObject obj = base.Serialize();
		// Only Count is written, under "c"; the selection fields are not.
		obj["c"] = Count;
		return obj;
	}

	public override void		Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		JSONHelper.Get(_data, "c", ref Count);
	}
}
