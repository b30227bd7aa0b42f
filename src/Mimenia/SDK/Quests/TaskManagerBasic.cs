/*
 * Keeps one player's list of active quests and the IDs of finished premade quests, and decides
 * which premade quest from a TaskData to hand out next. Quests enter through the AddQuest
 * overloads and leave through QuestComplete, QuestReject or QuestCancel. Each change fires a
 * per-instance callback, which Awake chains to the matching static global event and to onUpdate,
 * and onUpdate in turn raises OnGlobalUpdate. Only CompletePremades is saved: Serialize writes it
 * under "cmp", and Deserialize reads it back after BeforeDeserialize has cleared both lists.
 */
using System;
using System.Collections.Generic;

namespace Mimenia.SDK.Quests
{
    public abstract class TaskManagerBasic : PlayerStoredOptional
    {
        /// <summary>
        /// Not written by Serialize here; once BeforeDeserialize clears it, it fills again only
        /// through AddQuest.
        /// </summary>
        [NonSerialized] public List<QuestInfo> ActiveQuests = new List<QuestInfo>();

        public static event Action<TaskManagerBasic, QuestInfo> OnGlobalQuestNew;
        public static event Action<TaskManagerBasic, QuestInfo> OnGlobalQuestComplete;
        public static event Action<TaskManagerBasic, QuestInfo> OnGlobalQuestReject;
        public static event Action<TaskManagerBasic> OnGlobalUpdate;

        /// <summary>
        /// Explicit accessors over the protected fields below, so subclasses can invoke the
        /// delegates while outside code can only add and remove handlers.
        /// </summary>
        public event Action OnReady
        {
            add
            {
                onReady = (Action)Delegate.Combine(onReady, value);
            }

            remove
            {
                if (onReady != null)
                {
                    onReady = (Action)Delegate.Remove(onReady, value);
                }
            }
        }

        public event Action OnUpdate
        {
            add
            {
                onUpdate = (Action)Delegate.Combine(onUpdate, value);
            }

            remove
            {
                if (onUpdate != null)
                {
                    onUpdate = (Action)Delegate.Remove(onUpdate, value);
                }
            }
        }

        public event Action OnGotReward
        {
            add
            {
                onGotReward = (Action)Delegate.Combine(onGotReward, value);
            }

            remove
            {
                if (onGotReward != null)
                {
                    onGotReward = (Action)Delegate.Remove(onGotReward, value);
                }
            }
        }

        public event Action OnCollect
        {
            add
            {
                onCollect = (Action)Delegate.Combine(onCollect, value);
            }

            remove
            {
                if (onCollect != null)
                {
                    onCollect = (Action)Delegate.Remove(onCollect, value);
                }
            }
        }

        public event Action<QuestInfo> OnQuestNew
        {
            add
            {
                onQuestNew = (Action<QuestInfo>)Delegate.Combine(onQuestNew, value);
            }

            remove
            {
                if (onQuestNew != null)
                {
                    onQuestNew = (Action<QuestInfo>)Delegate.Remove(onQuestNew, value);
                }
            }
        }

        public event Action<QuestInfo> OnQuestComplete
        {
            add
            {
                onQuestComplete = (Action<QuestInfo>)Delegate.Combine(onQuestComplete, value);
            }

            remove
            {
                if (onQuestComplete != null)
                {
                    onQuestComplete = (Action<QuestInfo>)Delegate.Remove(onQuestComplete, value);
                }
            }
        }

        public event Action<QuestInfo> OnQuestReject
        {
            add
            {
                onQuestReject = (Action<QuestInfo>)Delegate.Combine(onQuestReject, value);
            }

            remove
            {
                if (onQuestReject != null)
                {
                    onQuestReject = (Action<QuestInfo>)Delegate.Remove(onQuestReject, value);
                }
            }
        }

        protected Action<QuestInfo> onQuestNew;
        protected Action<QuestInfo> onQuestComplete;
        protected Action<QuestInfo> onQuestReject;
        protected Action onReady;
        protected Action onUpdate;
        protected Action onGotReward;
        protected Action onCollect;

        /// <summary>
        /// Player level at which this manager opens up; with AppearLevel 5, IsAvailable is false at
        /// level 4 and true at level 5.
        /// </summary>
        public int AppearLevel;

        protected JsonObject serialized;
        protected bool changed = false;

        /// <summary>
        /// ComplexIDs of finished premades; for premades, this list alone drives QuestIsComplete
        /// and both the repeat check and the previousQuests check in QuestIsAvaliable.
        /// </summary>
        protected List<int> CompletePremades = new List<int>();

        public virtual bool IsReady
        {
            get
            {
                return IsAvailable;
            }
        }

        public virtual bool IsAvailable
        {
            get
            {
                return Player.level >= AppearLevel;
            }
        }

        public abstract QuestType GetQuestType();

        public abstract Entities.EntityBase GetTarget(QuestInfo _quest = null);

        /// <summary>
        /// Delegate.Combine appends, so handlers added through the public events after Awake run
        /// after the global broadcast; every new, complete or reject callback ends by firing
        /// onUpdate.
        /// </summary>
        protected virtual void Awake()
        {
            onQuestNew += _info =>
            {
                OnGlobalQuestNew.Execute(this, _info);
                onUpdate.Execute();
            };

            onQuestComplete += _info =>
            {
                OnGlobalQuestComplete.Execute(this, _info);
                onUpdate.Execute();
            };

            onQuestReject += _info =>
            {
                OnGlobalQuestReject.Execute(this, _info);
                onUpdate.Execute();
            };

            onUpdate += () =>
            {
                OnGlobalUpdate.Execute(this);
            };
        }

        /// <summary>
        /// Null gives false; otherwise the quest is marked Complete and removed from ActiveQuests
        /// (no error if it is absent), then listeners are notified and the cached save is marked
        /// for rebuilding.
        /// </summary>
        public virtual bool QuestComplete(QuestInfo _quest)
        {
            if (_quest == null)
            {
                return false;
            }

            var premade = _quest as PremadeQuest;
            if (premade != null)
            {
                CompletePremades.Add(premade.ComplexID);
            }

            _quest.state = QuestState.Complete;
            ActiveQuests.Remove(_quest);

            onQuestComplete.Execute(_quest);

            changed = true;

            return true;
        }

        /// <summary>
        /// Premades are checked against CompletePremades, so the answer follows what Serialize and
        /// Deserialize carry; other quests use their state field.
        /// </summary>
        public bool QuestIsComplete(QuestInfo _quest)
        {
            if (_quest == null)
            {
                return false;
            }

            var premade = _quest as PremadeQuest;
            if (premade != null)
            {
                return CompletePremades.Contains(_quest.ComplexID);
            }

            return _quest.state == QuestState.Complete;
        }

        public virtual bool QuestReject(QuestInfo _quest)
        {
            if (_quest == null)
            {
                return false;
            }

            if (!_quest.IsSkipable)
            {
                return false;
            }

            // A rejected premade counts as completed for availability and prerequisites. As in
            // QuestComplete, the changed flag is set here.
            var premade = _quest as PremadeQuest;
            if (premade != null)
            {
                CompletePremades.Add(premade.ComplexID);
            }

            _quest.state = QuestState.Complete;
            ActiveQuests.Remove(_quest);
            onQuestReject.Execute(_quest);

            changed = true;

            return true;
        }

        /// <summary>
        /// Puts the quest back to state None without recording a completion, so a premade can pass
        /// QuestIsAvaliable again; it raises the reject callback and leaves changed as it was.
        /// </summary>
        public bool QuestCancel(QuestInfo _quest)
        {
            if (_quest == null)
            {
                return false;
            }

            _quest.state = QuestState.None;
            ActiveQuests.Remove(_quest);
            onQuestReject.Execute(_quest);

            return true;
        }

        /// <summary>
        /// Splits the ComplexID through QuestInfo, looks the owner up in TaskDatabase and searches
        /// its premades by quest ID; a negative owner or a missing model gives null.
        /// </summary>
        public PremadeQuest GetPremadeById(int _complexID)
        {
            int owner = QuestInfo.GetOwnerID(_complexID);
            if (owner >= 0)
            {
                var model = TaskDatabase.instance[owner];
                if (model != null)
                {
                    int id = QuestInfo.GetQuestID(_complexID);
                    return model.PremadeQuests.Find(t => t.ID == id);
                }
            }

            return null;
        }

        /// <summary>
        /// Removes one matching ID, so that premade passes the completion check in QuestIsAvaliable
        /// again.
        /// </summary>
        public void ResetCompletionFlag(int _id)
        {
            CompletePremades.Remove(_id);
        }

        /// <summary>
        /// A premade is offered only if the player's level reaches levelNeeded, it is neither
        /// finished nor active, every previousQuests entry is finished, and every RequiredQuests
        /// entry is playing or complete; for example, levelNeeded 3 at level 2 fails at once.
        /// </summary>
        public bool QuestIsAvaliable(PremadeQuest _quest)
        {
            if (Player.Current.level < _quest.levelNeeded || CompletePremades.Contains(_quest.ComplexID) || ActiveQuests.Contains(_quest))
            {
                return false;
            }

            for (int i = _quest.previousQuests.Count - 1; i >= 0; --i)
            {
                // previousQuests holds plain quest IDs, each combined with this quest's OwnerID,
                // so prerequisites refer to premades of the same owner.
                if (!CompletePremades.Contains(QuestInfo.MakeComplexID(_quest.previousQuests[i], _quest.OwnerID)))
                {
                    return false;
                }
            }

            for (int i = _quest.RequiredQuests.Count - 1; i >= 0; --i)
            {
                if (!Player.Quests.IsPlayingOrComplete(_quest.RequiredQuests[i]))
                {
                    return false;
                }
            }

            return true;
        }

        public int GetAvailiblePremadeCount(TaskData genData)
        {
            int count = 0;

            foreach (var q in genData.PremadeQuests)
            {
                if (QuestIsAvaliable(q))
                {
                    ++count;
                }
            }

            return count;
        }

        /// <summary>
        /// The first available entry in list order wins, so the order of PremadeQuests sets the
        /// order in which quests are handed out.
        /// </summary>
        protected QuestInfo GetPremade(IList<PremadeQuest> _quests)
        {
            foreach (var q in _quests)
            {
                if (QuestIsAvaliable(q))
                {
                    return q;
                }
            }
            return null;
        }

        public virtual QuestInfo GetPremade(TaskData genData)
        {
            if (genData == null)
            {
                return null;
            }

            var quest = GetPremade(genData.PremadeQuests);
            if (quest != null)
            {
                quest.Owner = genData;
            }

            return quest;
        }

        /// <summary>
        /// Only checks availability, sets no Owner, and expects a non-null _genData.
        /// </summary>
        public bool GotPremade(TaskData _genData)
        {
            return GetPremade(_genData.PremadeQuests) != null;
        }

        /// <summary>
        /// Prefers an available premade and tags it Premade; only when none is available does
        /// _genData generate a fresh quest, and either way the quest's type is copied from Category
        /// before the quest is activated.
        /// </summary>
        public virtual QuestInfo AddQuest(TaskData _genData)
        {
            var newQuest = GetPremade(_genData);
            if (newQuest != null)
            {
                newQuest.complex = QuestComplexity.Premade;
            }
            else
            {
                if (_genData == null)
                {
                    UnityEngine.Debug.LogError("TaskData is null! Can't genereate a quest.");
                    return null;
                }

                newQuest = _genData.Generate();
            }

            newQuest.type = _genData.Category;
            AddQuest(newQuest);

            return newQuest;
        }

        /// <summary>
        /// An "id" of 0 or more marks a premade, found by combining it with "ow"; a missing "id"
        /// (default -1) creates a new QuestInfo. Deserialize then fills that instance in place, so
        /// for a premade the object from the database's PremadeQuests list is the one that gets
        /// restored.
        /// </summary>
        public virtual QuestInfo AddQuest(JsonObject _questData)
        {
            QuestInfo info;
            int questId = JSONHelper.Get<int>(_questData, "id", -1);

            if (questId >= 0)
            {
                info = GetPremadeById(QuestInfo.MakeComplexID(questId, JSONHelper.Get<int>(_questData, "ow", -1)));
                if (info == null) { UnityEngine.Debug.LogError("Premade quest not found"); return null; }
            }
            else
            {
                info = new QuestInfo();
            }

            info.Deserialize(_questData);

            AddQuest(info);
            return info;
        }

        /// <summary>
        /// A duplicate add returns without firing events; otherwise the quest is set to Active
        /// before listeners hear of it.
        /// </summary>
        public void AddQuest(QuestInfo _info)
        {
            if (ActiveQuests.Contains(_info))
            {
                return;
            }

            _info.state = QuestState.Active;
            ActiveQuests.Add(_info);

            onQuestNew.Execute(_info);
        }

        public QuestInfo FindQuest(short id)
        {
            return ActiveQuests.Find(x => x.ID == id);
        }

        /// <summary>
        /// Returns the first active quest with any task whose itemID matches the item's id.
        /// </summary>
        public QuestInfo FindQuest(ItemData _item)
        {
            foreach (var quest in ActiveQuests)
            {
                foreach (var task in quest.tasks)
                {
                    if (task.itemID == _item.id)
                    {
                        return quest;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Clearing here makes loaded data replace the current lists rather than append to them.
        /// </summary>
        public override void BeforeDeserialize()
        {
            ActiveQuests.Clear();
            CompletePremades.Clear();
        }

        /// <summary>
        /// Keeps _data as the cached save and clears changed, so Serialize returns this same object
        /// until a completion or rejection sets changed; a missing "cmp" leaves CompletePremades
        /// empty.
        /// </summary>
        public override void Deserialize(JsonObject _data)
        {
            changed = false;
            serialized = _data;

            var completes = JSONHelper.Get<JsonArray>(_data, "cmp");
            if (completes != null)
            {
                foreach (var c in completes)
                {
                    CompletePremades.Add(c.Cast<int>());
                }
            }
        }

        public override JsonObject Serialize()
        {
            // The save is rebuilt only when there is no cache or changed is set; changed is not
            // cleared here.
            if (serialized == null || changed)
            {
                serialized = new JsonObject();

                var completes = new JsonArray();
                foreach (var cmp in CompletePremades)
                {
                    completes.Add(cmp);
                }
                serialized["cmp"] = completes;
            }

            return serialized;
        }
    }
}
