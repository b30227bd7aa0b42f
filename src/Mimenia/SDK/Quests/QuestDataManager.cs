/*
 * Defines the serializable data of a quest: item-based tasks and rewards, the quest record that
 * holds them, and a premade variant whose definition lives on the object and whose saved state is
 * only ID, owner and task progress. QuestInfo converts to and from short-keyed JSON and caches the
 * last JSON object, rebuilding it only when nothing is cached or the changed flag is set. Task
 * progress is either stored on the task or read live from QuestConnections, depending on the task
 * type.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Quests {
	[Serializable]
	public class QuestTask {
		public QuestTask() { }
		/// <summary>
		/// Each item-based constructor creates an Items_Get task.
		/// </summary>
		public QuestTask(int _itemId, int _count) {
			itemID = _itemId;
			itemCount = _count;
			type = QuestTaskType.Items_Get;
		}
		public QuestTask(Items.Item _item)
			: this(_item.id, (int)_item.Count) { }
		public QuestTask(ItemData _item, int _count)
			: this(_item.id, _count) { }

		// Fields

		public QuestTaskType type;
		[TypeSwitch(typeof(ItemDatabase))]
		public int itemID;
		public int itemCount = 1;
		[NonSerialized]
		protected int _progress;

		// Functions

		public ItemData Data { get { return ItemDatabase.instance[itemID]; } }
		/// <summary>
		/// A new Item is built on every read from Data and itemCount.
		/// </summary>
		public Items.Item Item { get { return new Items.Item(this.Data, itemCount); } }
		/// <summary>
		/// Types for which NeedSaveProgress is true keep progress in _progress and serialize it.
		/// For other types the getter asks QuestConnections and the setter drops the value.
		/// </summary>
		public int progress {
			get {
				if (QuestConnections.NeedSaveProgress(type))
					return _progress;

				return QuestConnections.GetTaskProgress(this);
			}
			set {
				if (QuestConnections.NeedSaveProgress(type))
					_progress = value;
			}
		}

		public override string ToString() {
			return string.Concat(type, ", need ", ItemDatabase.instance[itemID].name, " x ", itemCount, ". Progress: ", progress);
		}

		public static explicit operator Items.Item(QuestTask _info) {
			return new Items.Item(_info.itemID, _info.itemCount);
		}
	}

	[Serializable]
	public class QuestReward {
		public QuestReward() { }
		public QuestReward(int _itemId, int _count) {
			itemID = _itemId;
			itemCount = _count;
			type = QuestRewardType.Items;
		}
		public QuestReward(Items.Item _item)
			: this(_item.id, (int)_item.Count) { }
		public QuestReward(ItemData _item, int _count)
			: this(_item.id, _count) { }

		// Fields

		public QuestRewardType type;
		public QuestRewardVisibility visibility;
		[TypeSwitch(typeof(ItemDatabase))]
		public int itemID;
		public int itemCount = 1;

		// Functions

		public ItemData Data { get { return ItemDatabase.instance[itemID]; } }
		public Items.Item Item { get { return new Items.Item(itemID, itemCount); } }

		public override string ToString() {
			return string.Concat(type, ", recieve ", ItemDatabase.instance[itemID].name, " x ", itemCount);
		}

		/// <summary>
		/// Reads the same short keys Serialize writes; a null object leaves the reward unchanged.
		/// </summary>
		public virtual void Deserialize(JsonObject data) {
			if (data == null)
				return;

			this.type = (QuestRewardType)JSONHelper.Get<byte>(data, "t");
			this.itemID = JSONHelper.Get<int>(data, "i");
			this.itemCount = JSONHelper.Get<int>(data, "c");
			this.visibility = (QuestRewardVisibility)JSONHelper.Get<byte>(data, "v");
		}

		public virtual JsonObject Serialize() {
			JsonObject data = new JsonObject();
			data.Add("t", this.type);
			data.Add("i", this.itemID);
			data.Add("c", this.itemCount);
			data.Add("v", this.visibility);
			return data;
		}
	}

	[Serializable]
	public class QuestInfo : ISerializable<JsonObject> {

		// Fields

		public QuestType type;
		public byte questGiver;
		public QuestState state;
		public List<QuestTask> tasks = new List<QuestTask>();
		public List<QuestReward> rewards = new List<QuestReward>();
		public bool IsSkipable = true;
		public bool IsBuyable = true;

		[HideInInspector]
		public int OwnerID = -1;
		public short ID = -1;
		private QuestComplexity _complex;
		[NonSerialized]
		private long _time = -1;
		/// <summary>
		/// Кэш сериализованного квеста
		/// </summary>
		protected JsonObject serialized = null;
		/// <summary>
		/// Set by the time setter and SetComplete in this class; Serialize rebuilds the cached JSON
		/// when it is true, then clears it.
		/// </summary>
		protected bool changed = false;

		// Functions

		public DatabaseEntry Owner { set { OwnerID = value != null ? value.id : -1; } }
		public int ComplexID { get { return MakeComplexID(ID, OwnerID); } }
		/// <summary>
		/// Packs the owner into the high 16 bits, shifted by one so owner -1 maps to 0, and the
		/// quest ID into the low 16 bits. Owner 2 and ID 5 give (3 &lt;&lt; 16) | 5 = 196613;
		/// GetOwnerID returns (196613 &gt;&gt; 16) - 1 = 2 and GetQuestID returns 196613 &amp;
		/// 0xFFFF = 5.
		/// </summary>
		public static int MakeComplexID(int _id, int _owner) { return ((_owner + 1) << 16) | _id; }
		public static int GetOwnerID(int _id) { return (_id >> 16) - 1; }
		public static TEntry GetOwner<TEntry>(Database _db, int _id) where TEntry : DatabaseEntry { return _db[GetOwnerID(_id)] as TEntry; }
		public static int GetQuestID(int _id) { return _id & 0xFFFF; }
		public long time {
			get { return _time; }
			set {
				_time = value;
                changed = true;
            }
		}
		public void SetComplete() {
			state = QuestState.Complete;
            changed = true;
        }

		/// <summary>
		/// True only for an active quest whose every task has progress at least itemCount; an
		/// active quest with no tasks counts as ready.
		/// </summary>
		public bool ready {
			get {
				if (state != QuestState.Active)
					return false;

				foreach (var task in tasks) {
					if (task.progress < task.itemCount)
						return false;
				}
				return true;
			}
		}
		public void OnSetActive() {
			QuestConnections.SetActive(this);
		}

		public void OnSetDone() {
			QuestConnections.SetDone(this);
        }

        public virtual QuestComplexity complex {
            get { return _complex; }
            set { _complex = value; }
        }

		public override string ToString() {
			var builder = new System.Text.StringBuilder();
			builder.AppendLine("Quest of type " + type + " from " + questGiver);
			builder.AppendLine("Tasks: ");
			foreach (var task in tasks) {
				builder.AppendLine(task.ToString());
			}

			builder.AppendLine("Reward: ");
			foreach (var reward in rewards) {
				builder.AppendLine(reward.ToString());
			}
			return builder.ToString();
		}

		#region Serialization

		public virtual void Deserialize(JsonObject data) {
			// The input object becomes the cache, so a later Serialize returns it as-is until
			// changed is set.
			serialized = data;
			ID = JSONHelper.Get<short>(data, "id", -1);
			OwnerID = JSONHelper.Get<int>(data, "ow", -1);
			questGiver = JSONHelper.Get<byte>(data, "g", 0);
			type = JSONHelper.Get<QuestType>(data, "t", 0);
			_time = JSONHelper.Get<long>(data, "tm", -1);

			var tasksJson = JSONHelper.Get<JsonArray>(data, "task");

			if (tasksJson != null) {
				this.tasks = new List<QuestTask>(tasksJson.Count);
				for (int ind = 0; ind < tasksJson.Count; ++ind) {
					JsonObject taskJson = tasksJson[ind] as JsonObject;

					// Object-initializer assignments run in order, so type is set before progress;
					// the progress setter needs the type to decide whether to keep the value.
					QuestTask task = new QuestTask {
                        type = JSONHelper.Get<QuestTaskType>(taskJson, "t", 0),
                        itemID = JSONHelper.Get<int>(taskJson, "i", 0),
                        itemCount = JSONHelper.Get<int>(taskJson, "c", 0),
						progress = JSONHelper.Get<int>(taskJson, "p", 0)
                    };
                    // Tasks and rewards whose item ID has no database entry are dropped, so the
                    // lists can be shorter than the JSON arrays.
                    if (task.Data != null)
						tasks.Add(task);
				}
			}

			var rewardsJson = JSONHelper.Get<JsonArray>(data, "rew");

			if (rewardsJson != null) {
				this.rewards = new List<QuestReward>(rewardsJson.Count);
				for (int ind = 0; ind < rewardsJson.Count; ++ind) {
					JsonObject rewardJson = rewardsJson[ind] as JsonObject;

                    QuestReward reward = new QuestReward {
                         type = JSONHelper.Get<QuestRewardType>(rewardJson, "t", 0),
                         itemID = JSONHelper.Get<int>(rewardJson, "i", 0),
                         itemCount = JSONHelper.Get<int>(rewardJson, "c", 0),
                         visibility = JSONHelper.Get<QuestRewardVisibility>(rewardJson, "v", 0)
                     };
                     if (reward.Data != null) {
                         rewards.Add(reward);
                     }
                }
            }

			// The presence of the done key alone marks completion; Serialize writes it with an
			// empty string value.
			state = !data.ContainsKey("done") ? QuestState.Active : QuestState.Complete;
		}

		public virtual JsonObject Serialize() {
			if (serialized == null || changed) {
				changed = false;
				var data = new JsonObject();
				var tasksJson = new JsonArray();

				// Fields equal to their Deserialize defaults are left out: an ID or owner below
				// zero and a zero giver. Time is written only while it lies after Clocks.time.
				if (ID >= 0)
					data["id"] = ID;

				if (OwnerID >= 0)
					data["ow"] = OwnerID;

				if (this.questGiver > 0)
					data["g"] = this.questGiver;

				data["t"] = (byte)this.type;

				if (time > Clocks.time)
					data["tm"] = this.time;

				foreach (var task in this.tasks) {
					var taskJson = new JsonObject();
					taskJson.Add("t", (byte)task.type);
					taskJson.Add("i", task.itemID);
					taskJson.Add("c", task.itemCount);
					if (QuestConnections.NeedSaveProgress(task.type)) {
						taskJson.Add("p", task.progress);
					}

					tasksJson.Add(taskJson);
				}
				data.Add("task", tasksJson);

				if (this.state == QuestState.Complete)
					data.Add("done", string.Empty);

				{
					var rewardsJson = new JsonArray();
					foreach (var reward in this.rewards) {
						var rewardJson = new JsonObject();
						rewardJson.Add("t", (byte)reward.type);
						rewardJson.Add("i", reward.itemID);
						rewardJson.Add("c", reward.itemCount);
						rewardJson.Add("v", (byte)reward.visibility);

						rewardsJson.Add(rewardJson);
					}
					
					data.Add("rew", rewardsJson);

                    this.serialized = data;
                }
            }

			return serialized;
		}

		/// <summary>
		/// MemberwiseClone is shallow, so the clone shares the tasks and rewards lists and the
		/// cached JSON with the original.
		/// </summary>
		public QuestInfo Clone() {
			QuestInfo clone = MemberwiseClone() as QuestInfo;
			return clone;
		}
		#endregion
	}

	[Serializable]
	public class PremadeQuest : QuestInfo {

		public PremadeQuest() { }

		public byte levelNeeded = 1;
        public List<int> previousQuests = new List<int>();
		public List<QuestData> RequiredQuests = new List<QuestData>();

		/// <summary>
		/// Always reports Premade; assignments are ignored.
		/// </summary>
		public override QuestComplexity complex {
            get { return QuestComplexity.Premade; }
            set {}
        }

		#region Serialization

		/// <summary>
		/// Only progress is loaded, by position, onto the tasks already defined on this object.
		/// JSON entries beyond the task count are logged and skipped, and state is always set to
		/// Active.
		/// </summary>
		public override void Deserialize(JsonObject data) {
			this.serialized = data;

			ID = JSONHelper.Get<short>(data, "id", -1);
			OwnerID = JSONHelper.Get<short>(data, "ow", -1);

			JsonArray tasksJson = JSONHelper.Get<JsonArray>(data, "task");

			if (tasksJson != null) {
				for (int ind = 0; ind < tasksJson.Count; ++ind) {
					if (!tasks.IsInRange(ind)) {
						Debug.LogError("Error loading progress of quest with ID " + ID + ": Task #" + ind + " does not exists.");
					} else {
						JsonObject taskJson = tasksJson[ind] as JsonObject;
						tasks[ind].progress =
							JSONHelper.Get<int>(taskJson, "p", 0);
					}
				}
			}

			state = QuestState.Active;
		}

		/// <summary>
		/// Writes only id, owner and each task's progress in task order, matching what Deserialize
		/// reads back by index.
		/// </summary>
		public override JsonObject Serialize() {
			if (serialized == null || changed) {
				var data = new JsonObject();
				var tasksJson = new JsonArray();
				data.Add("id", ID);
				if (OwnerID >= 0)
					data.Add("ow", OwnerID);

				foreach (var task in tasks) {
					var taskJson = new JsonObject();
					taskJson.Add("p", task.progress);

					tasksJson.Add(taskJson);
				}
				data.Add("task", tasksJson);

				this.serialized = data;
			}
			Debug.Log(serialized);

			return serialized;
		}
		#endregion
	}
}
