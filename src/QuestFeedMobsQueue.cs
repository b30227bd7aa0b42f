/*
 * Quest logic that walks through a list of mobs one at a time. Each NPC sale anywhere destroys the
 * current mob, advances Progress and spawns the next mob at Position, and the quest completes
 * after the last one. Progress is an index into MobQueue; it is shown as the objective count and
 * saved under the "p" key so a restored quest resumes at the same mob.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class QuestFeedMobsQueue : QuestLogic {
    public const string Name = "Quests/CompleteTasksQueue";

    private int Progress = 0;
	[Tooltip("Список мобов")]
	public EntityData[] MobQueue;
	[VectorPositioner]
	public Vector3 Position;
    [Tooltip("Уничтожить моба после выполнения квеста")]
    [SerializeField]
    private bool destroyAfterComplete = false;

	/// <summary>
	/// Used only for the objective icon; the entry is fetched by fixed index on each read.
	/// </summary>
	TaskData taskGenerator {
		get { return TaskDatabase.instance[2]; }
	}

	public override QuestActions.Objective GetObjectivesInfo() {
		return new QuestActions.Objective(this, Language.Get("QuestCompleteTasks", "TaskData2"), taskGenerator.icon, Progress, MobQueue.Length);
	}

	/// <summary>
	/// Highlights the first queued mob that currently exists on the map, searching from the start
	/// of the queue.
	/// </summary>
	public override void Show() {
		foreach (var mob in MobQueue) {
			EntityBase ms = Player.Current.Entities.GetEntity(mob);
			if (ms != null) {
				ShowObject(ms, false);
				break;
			}
		}
	}

	protected override void OnQuestBegin() {
        // Removing before adding keeps a single subscription when the quest begins again.
        if (Progress >= MobQueue.Length) {
            Complete();
        } else {
            EntityNPC.OnGlobalSold -= Refresh;
            EntityNPC.OnGlobalSold += Refresh;
		}
    }
    protected override void OnEnd() {
        EntityNPC.OnGlobalSold -= Refresh;
    }
    // OnEnable attaches it again through OnQuestBegin while the quest plays.
    protected override void OnDisable() {
        base.OnDisable();
        EntityNPC.OnGlobalSold -= Refresh;
    }

    /// <summary>
    /// Any NPC sale in the game advances the queue. The current mob is destroyed only if it is
    /// present on the map.
    /// </summary>
    private void Refresh(EntityNPC entityNPC, QuestInfo _questInfo) {
        // Expects Progress to be below MobQueue.Length on entry, and OnQuestBegin subscribes only
        // in that case. With three mobs and Progress 2, the sale destroys mob 2, Progress becomes
        // 3 and the quest completes.
        EntityBase ms = Player.Current.Entities.GetEntity(MobQueue[Progress]);
        if (ms != null)
            ms.Destroy(false, true);
        Progress++;
        onProgressUpdate.Execute();
        if (Progress >= MobQueue.Length) 
            Complete();
        else {
            // A spawned entity that is not an EntityCitizen is left without a view or a quest.
            var spawn = EntityBase.Create(MobQueue[Progress], Position) as EntityCitizen;
            if (spawn == null) 
                return;
            spawn.ViewObjectCreate();
            spawn.GiveQuest();
        }
    }

    /// <summary>
    /// The mob at the current queue position is spawned, including when progress was restored.
    /// </summary>
    protected override void OnStart() {
        if (Progress >= MobQueue.Length) {
            Complete();
            return;
        }
		var spawn = EntityBase.Create(MobQueue[Progress], Position) as EntityCitizen;
		if (spawn == null) 
			return;
		spawn.ViewObjectCreate();
		spawn.GiveQuest();
    }

    public override JsonObject Serialize() {
		JsonObject data = base.Serialize();
        data["p"] = Progress;
		return data;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);

		this.Progress = JSONHelper.Get<int>(_data, "p");
	}

}
