using Mimenia.SDK.Items;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[ExecuteInEditMode]
public class QuestData : DatabaseEntry {
    public QuestCategory Category;
    public StringLocale Title, Description;
    [Tooltip("Квест может выполняться только на указанном уровне")]
    public bool LevelBinding;
    [Tooltip("Уровень игрока с которого данный квест может быть запущен")]
    public int Level = 1;
    [Tooltip("Список квестов, необходимых для завершения прежде чем данный квест может быть запущен")]
    public QuestData[] RequiredQuests = new QuestData[0];
    [Tooltip("Необходимое значение опыта для запуска квеста")]
    public int StartExp;

    [Tooltip("Награда за выполнение квеста")]
    public Item[] Reward = new Item[0];

    [Tooltip("Префаб моба, дающего квест")]
    public GameObject GiverPrefab;

    [Tooltip("Использовать ли отложенный запуск для квеста.")]
    public bool UsePending = true;

    [SerializeField] GameObject holder;
    public GameObject Holder {
        get {
            return holder;
        }
    }

    [SerializeField]
    private QuestActionsOrder order;

    public QuestActionsOrder Order { get { return order; } }

    /// <summary>
    /// Order must be assigned, otherwise this throws.
    /// </summary>
    public List<QuestActions> Stages { get { return Order.Acts; } }

    /// <summary>
    /// Returns null instead of throwing when the position has no stage.
    /// </summary>
    public QuestActions GetStage(int _position) => Stages.Get(_position, null);

    /// <summary>
    /// The running copy of this quest for the current player, or null.
    /// </summary>
    QuestActionsOrder Running {
        get { return Mimenia.SDK.Player.Current == null ? null : Mimenia.SDK.Player.Current.Quests.GetActive(this); }
    }

    /// <summary>
    /// The stages of the running quest, or those of the asset while it does not run.
    /// </summary>
    public List<QuestActions> Actions {
        get {
            QuestActionsOrder running = Running;
            return running != null ? running.Acts : Stages;
        }
    }

    /// <summary>
    /// The stage the quest is at: the index of the running stage, 0 while the quest does not run.
    /// </summary>
    public int GetIndex() {
        QuestActionsOrder running = Running;
        if (running == null || running.Active == null)
            return 0;
        return Mathf.Max(0, running.Acts.IndexOf(running.Active));
    }

    /// <summary>
    /// What the quest window shows for each stage: the description, and the rewards the claim
    /// gives (the running stage adds its objectives' bonus rewards).
    /// </summary>
    public List<StageDescription> Descriptions {
        get {
            List<QuestActions> actions = Actions;
            var result = new List<StageDescription>(Mathf.Max(1, actions.Count));
            for (int i = 0; i < Mathf.Max(1, actions.Count); i++) {
                QuestActions stage = actions.Get(i, null);
                result.Add(new StageDescription {
                    Text = Description,
                    Rewards = stage != null && stage.IsPlaying ? stage.GetReward() : new List<Item>(Reward)
                });
            }
            return result;
        }
    }

    public class StageDescription {
        public string Text;
        public List<Item> Rewards;
    }

    public override List<ScriptableObject> ComponentList()
    {
        // Quests have no component list.
        return null;
    }

    public override string GetCategoryKey() {
        return Category.ToString();
    }

    /// <summary>
    /// The category is stored as a byte, so QuestCategory values must fit 0 to 255.
    /// </summary>
    public override byte GetCategoryID() {
        return (byte)Category;
    }

    public override void SetCategory(byte _categoryID) {
        Category = (QuestCategory)_categoryID;
    }
}
