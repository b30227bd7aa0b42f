/*
 * Counts completed tasks that belong to Target and completes after Count of them. The global
 * quest-complete event increments Progress, and with IgnoreTimeouts the NPC sold event tries to
 * finish a matching NPC quest and send the NPC out again while more are needed. OnStart completes
 * at once when the target has no requests and no premade tasks left, and Progress is saved under
 * "p".
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using System.Collections.Generic;
using UnityEngine;

public class QuestLogicCompleteTasks :  QuestLogic
{
	public const string Name = "Quests/CompleteTasks";
	public int          Count = 1;
	public TaskData     Target;
	public bool         ShowProgress = true;
	public bool         IgnoreTimeouts = false;
	int                 Progress;

    protected override void	OnQuestBegin()
    {
        // Progress restored from a save may already meet the count, and then no handlers are
        // attached.
        if ( Progress>= Count)
        {
            Complete();
            return;
        }
        TaskManagerBasic.OnGlobalQuestComplete	+= CheckComplete;
		if (IgnoreTimeouts)
			EntityNPC.OnGlobalSold += Refresh;
	}
	protected override void	OnEnd()
    {
        TaskManagerBasic.OnGlobalQuestComplete	-= CheckComplete;
		if (IgnoreTimeouts)
			EntityNPC.OnGlobalSold -= Refresh;
	}

	private void Refresh(EntityNPC _entityCitizen, QuestInfo _questInfo)
	{
		// Only NPCs holding a quest owned by Target are handled.
		if (_entityCitizen.Quest != null && _entityCitizen.Quest.OwnerID == Target.id)
		{
			_entityCitizen.TryCompleteQuest();
			// Another run is started only while more completions are still needed.
			if (Progress < Count)  
				_entityCitizen.TrySendToQuest(false);
		}
	}

	void	CheckComplete(TaskManagerBasic	_taskManagerBasic, QuestInfo _questInfo)
	{
		if (_questInfo.OwnerID != Target.id)
			return;
		Progress++;
        Extensions.Execute(onProgressUpdate);
		if (Progress >= Count)
			Complete();
	}

	protected override void OnStart()
	{
		// With nothing left to request, the count is treated as met so the check below completes
		// the quest.
		if (Target.RequestList.SourceList.Count == 0 && Player.Current.Tasks.GetAvailiblePremadeCount(Target) == 0)
		{
			Progress = Count;
		}
		if (Progress >= Count)
			Complete();
	}

	public override QuestActions.Objective	GetObjectivesInfo()
    {
        // ShowProgress chooses between a numeric counter and a plain done or not-done objective.
        if(ShowProgress==true)
            return new QuestActions.Objective(
                this,
                Language.Get("QuestCompleteTasks", Target.name.CapitalLocalize()),
					Target.icon,
                Progress,
                Count);
        return new QuestActions.Objective(
            this,
            Language.Get("QuestCompleteTasks", Target.name.CapitalLocalize()),
				Target.icon,
            (Progress >= Count));
    }

	public override void	Show()
	{
		List<EntityNPC> entitiesNPC = Mimenia.SDK.Player.Active.Entities.GetEntities<EntityNPC>();
		// Sorting puts NPCs with a quest first; the first whose quest belongs to Target is shown,
		// else the EntityGrot entity if its quest matches.
		entitiesNPC.Sort((l, r) => (r.Quest != null).CompareTo(l.Quest != null));
		foreach (EntityNPC entity in entitiesNPC)
			if (entity.Quest != null && entity.Quest.OwnerID == Target.id)
			{
				ShowObject(entity, false);
				return;
			}
		EntityGrot grot = Player.Active.Entities.GetEntity<EntityGrot>();
		if (grot != null)
			if (grot.Quest != null && grot.Quest.OwnerID == Target.id)
				ShowObject(grot, false);
	}

	public override JsonObject	Serialize()
	{
		JsonObject obj = base.Serialize();
		obj["p"] = Progress;
		return obj;
	}

	public override void		Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		Progress = JSONHelper.Get(_data, "p", 0);
	}
}
