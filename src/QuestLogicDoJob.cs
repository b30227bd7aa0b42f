/*
 * Defines a quest that counts production starts or drop collections on buildings, either for one
 * randomly chosen entity type or for any entity in a category. Generation fills the objective with
 * the target. Quest begin subscribes to the single global job-queue event that Job selects. Each
 * event passes the building's entity data to AddProgress, which filters it, increments progress
 * and completes the quest once Progress reaches Count. OnEnd picks the handler to remove by the
 * same Job switch, so Job must stay the same between begin and end or the handler stays
 * subscribed.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

[UsedImplicitly]
public class QuestLogicDoJob : QuestLogic<QuestLogicDoJob_Objective> {
	public const string Name = "Quests/DoJob";
	public const string Description = "Запустить производство/ Собрать урожай для категории в целом.";
	
	public enum SelectionKind {
		ByCategory,
		ByType
	}

	/// <summary>
	/// Only consulted for CollectDrop events: when set, claims made without the bonus active are
	/// ignored.
	/// </summary>
	[ConditionVisible("Job", "CollectDrop")] public bool RequireBonusActive;
	public SelectionKind QuestKind = SelectionKind.ByType;
	[Tooltip("Категория, здания которого типа будут учитываться.")] [ConditionVisible("QuestKind", "ByCategory")] public EntityCategory Category = EntityCategory.House;
	[Tooltip("Сущность, выбираемая из списка случайных образом.")] [ConditionVisible("QuestKind", "ByType")] public EntityDataList Entities = new EntityDataList();
	[Tooltip("BeginJob - Запустить таймер: загрузить бизнес, посадить пшеницу и т.д." +
	         "CollectDrop - Собрать произведенные предметы.")]
	public JobKind Job = JobKind.CollectDrop;
	[Tooltip("Награда за каждое дейсвие, увеличивающее счетчик.")] public ItemFloat[] RewardPerAction = new ItemFloat[0];

	/// <summary>
	/// Passes the objective's required action count to Convert, so the bonus depends on how many
	/// actions were demanded, not on how far progress has got.
	/// </summary>
	public override Item[] GetBonusReward() {
		return RewardPerAction.Convert(Obj.Count);
	}

	protected override void OnGenerate() {
		if (Obj == null) {
			Debug.LogError("Objective in DoJob is Null for " + name);
			return;
		}
		switch (QuestKind) {
		case SelectionKind.ByCategory:
			Obj.Generate(Category);
			break;
		case SelectionKind.ByType:
			List<EntityData> entitiesToSelect = new List<EntityData>(Entities.Count);
			// Builds the candidate pool, logging and skipping empty slots. An entity is left out
			// only when the player is below its minimum level and also owns none of it, so owned
			// entities stay eligible regardless of level.
			for (int i = Entities.Count - 1; i >= 0; i--) {
				var entity = Entities[i];
				if (entity == null) {
					Debug.LogError("Entity for DoJob Quest is not specified! " + name);
					continue;
				}
				if (Player.Current.level < entity.GetMinLevel() && Player.Current.Entities.GetEntity(entity) == null) continue;
				entitiesToSelect.Add(entity);
			}
			// One candidate is picked at random, so the reverse loop order does not affect the
			// result.
			Obj.Generate(entitiesToSelect.GetRandom());
			break;
		}
	}

	/// <summary>
	/// Editor validation returns null when there is no owner or for ByCategory. For ByType it
	/// returns an empty string when every entry is set and within the quest's level, otherwise one
	/// line per problem entry. This check uses the quest's level, while generation uses the
	/// player's level.
	/// </summary>
	public override string GetObjectivesCorrect() {
		if (OwnerActions == null) {
			return null;
		}
		string ret = null;
		switch (QuestKind) {
			case SelectionKind.ByType:
				if (Entities.Count == 0) {
					return "Entities are not specified!";
				}
				ret = string.Empty;
				for (int i = Entities.Count - 1; i >= 0; i--) {
					if (Entities[i] == null) {
						ret += "Entity at position " + i + " is not specified!\n";
					} else if (OwnerActions.OwnerQuest.Level < Entities[i].GetMinLevel()) {
						ret += "Entity " + Entities[i].name + " got level " + Entities[i].GetMinLevel() + " while quest got level " + OwnerActions.OwnerQuest.Level +"\n";
					}
				}
				break;
		}
		return ret;
	}

	protected override void OnQuestBegin() {
		base.OnQuestBegin();
		// Only the handler matching Job is attached.
		switch (Job) {
			case JobKind.BeginJob:
				ComponentJobQueueData.OnGlobalProduceEnqueue += OnBeginJob;
				break;
			case JobKind.CollectDrop:
				ComponentJobQueueData.OnGlobalDropsClaimed += OnCollectDrop;
				break;
		}
	}

	/// <summary>
	/// A generated count of zero or less leaves nothing to do, so the quest is dropped.
	/// </summary>
	public override bool ShouldAbandon() {
		return Obj.Count <= 0;
	}

	protected override void OnStart() {
		// Completes at once if the stored progress already meets the count.
		if (Obj.Progress >= Obj.Count) {
			Complete();
		}
	}

	protected override void OnEnd() {
		switch (Job) {
			case JobKind.BeginJob:
				ComponentJobQueueData.OnGlobalProduceEnqueue -= OnBeginJob;
				break;
			case JobKind.CollectDrop:
				ComponentJobQueueData.OnGlobalDropsClaimed -= OnCollectDrop;
				break;
		}
	}

	private void OnCollectDrop(ComponentJobQueueData _componentJobQueueData) {
		if (RequireBonusActive && !_componentJobQueueData.BonusActive) return;
		AddProgress(_componentJobQueueData.Entity.EntityData);
	}

	private void OnBeginJob(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
		AddProgress(_componentJobQueueData.Entity.EntityData);
	}

	/// <summary>
	/// Counts one action per event and ignores null data. ByType needs the very entity data chosen
	/// at generation, while ByCategory accepts any entity whose category matches. Listeners are
	/// notified before the completion check: with Count 3, the third matching event shows 3/3 and
	/// then completes.
	/// </summary>
	private void AddProgress(EntityData _data) {
		if (_data == null) return;
		switch (QuestKind) {
			case SelectionKind.ByType:
				if (_data != Obj.EntityType) return;
				break;
			case SelectionKind.ByCategory:
				if (_data.Category != Category) return;
				break;
		}
		++Obj.Progress;
		onProgressUpdate.Execute();
		if (Obj.Progress >= Obj.Count) Complete();
	}
	
	public override QuestActions.Objective GetObjectivesInfo() {
		switch (QuestKind) {
			case SelectionKind.ByType:
				return new QuestActions.Objective(this, string.Format(Language.Get($"QuestDoJob_{Job}"), Obj.EntityType == null ? "null" : Obj.EntityType.name.CapitalLocalize()),
						Language.Get(Obj.EntityType == null ? "null" : Obj.EntityType.name + "_hint"), Obj.EntityType != null ? Obj.EntityType.icon : null,
						Obj.Progress, Obj.Count);
			case SelectionKind.ByCategory:
				// The first entity registered under the category is used only for its icon.
				var dataByCategory = (EntityData) EntityDatabase.instance.GetByCategory(Category).First();
				return new QuestActions.Objective(this, string.Format(Language.Get($"QuestDoJob_{Job}"), Category.ToString().CapitalLocalize()),
						Language.Get(Category + "_hint"), dataByCategory != null ? dataByCategory.icon : null,
						Obj.Progress, Obj.Count);
		}

		return null;
	}

	/// <summary>
	/// Points at the player's matching buildings when any exist; otherwise opens the shop for that
	/// type or category.
	/// </summary>
	public override void Show() {
		List<EntityBase> entities;
		switch (QuestKind) {
			case SelectionKind.ByType:
				entities = Player.Current.Entities.GetEntities(Obj.EntityType);
				if (entities.Count > 0) {
					ShowObject(entities, true);
				} else {
					ShopWindow.Show(Obj.EntityType);
				}
				break;
			case SelectionKind.ByCategory:
				entities = Player.Current.Entities.GetEntities(Category);
				if (entities.Count > 0) {
					ShowObject(entities, true);
				} else {
					ShopWindow.Show(Category);
				}
				break;
		}
	}
	
	[System.Serializable]
	public class EntityDataList {
		public List<EntityData> List = new List<EntityData>();
		public int Count	{get { return List.Count; }}
		public EntityData this[int _i] {
			get { return List[_i]; }
			set { List[_i] = value; }
		}
	}

	public enum JobKind
	{
		[Tooltip("Запустить таймер: загрузить бизнес, посадить пшеницу и т.д.")]
		BeginJob,
		[Tooltip("Собрать произведенные предметы")]
		CollectDrop,
	}
}
