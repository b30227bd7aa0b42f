/*
 * Tracks the player's achievements by subscribing each one to the matching game event and
 * submitting progress when the event fits its filters. It also marks the achievement building in
 * the world whenever an achievement is done but its reward has not been claimed. Start makes the
 * first instance the static Instance and wires up every achievement. One frame later it shows the
 * notification, but only if achievements are unlocked. Achievements unlock once the player reaches
 * appearLevel and, if a quest is required, that quest is playing or complete. Save data keys each
 * achievement by its index in the list, so the list order must stay the same between saves.
 */
using UnityEngine;
using System.Collections;
using Mimenia.SDK.GUI;
using System;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using System.Collections.Generic;

namespace Mimenia.SDK.Quests
{

    public class AchievementManager : PlayerStored
    {

        /// <summary>
        /// Only the first manager whose Start runs sets this; later instances leave it unchanged
        /// and never wire up their achievements.
        /// </summary>
        public static AchievementManager Instance;

        [SerializeField]
        IconBubble iconPrefab;

        /// <summary>
        /// The id in EntityDatabase of the building type whose bubble node carries the notification
        /// bubble, shine and animation.
        /// </summary>
        [SerializeField, Id(typeof(EntityDatabase))]
        int achievementBuildingId;
        /// <summary>
        /// The player's entity of that type and its view, cached after the first successful lookup
        /// in AchievementBuilding.
        /// </summary>
        Entities.EntityBase _achievementBuildingEntity;
        EntityView _achievementBuildingView;

        /// <summary>
        /// Indexed by the done level from GetDoneAchievementLevel. A level with no sprite shows no
        /// bubble, but the shine and animation still play.
        /// </summary>
        [SerializeField]
        Sprite[] achievementsIcons = new Sprite[0];

        [SerializeField]
        AnimationClip notificationClip;


        public const string NameShort = "ac";
        public const string NameFull = "Achievements";

        /// <summary>
        /// if player reach this level achievement windows accessible (button puting on world)
        /// </summary>
        public int appearLevel = 7;
        /// <summary>
        /// A negative value means no quest is required, so QuestComplete is true.
        /// </summary>
        [SerializeField, Id(typeof(QuestDatabase))]
        int questRequired = -1;
        [SerializeField]
        StringLocale questCompleteMessage = "achievementQuestRequired";

        private bool QuestComplete
        {
            // A quest that has only been started already counts, because IsPlayingOrComplete is
            // accepted.
            get { return questRequired < 0 || this.Player.Quests.IsPlayingOrComplete(questRequired); }
        }

        public bool IsUnlocked
        {
            get
            {
                // For example, with appearLevel 7 and player level 6, this is false whatever the
                // quest state.
                return this.Player.level >= appearLevel && QuestComplete;
            }
        }

        /// <summary>
        /// Does nothing when already unlocked. The level gate is reported first, and the quest
        /// message appears only once the level is met.
        /// </summary>
        public void ShowUnlockMessage()
        {
            if (IsUnlocked)
                return;
            // Reaching the else branch means the level is met but QuestComplete is false, which
            // implies questRequired >= 0, so the QuestDatabase lookup uses a real id.
            if (this.Player.level < appearLevel)
                SoaringText.instance.Init(appearLevel, 1);
            else
                SoaringText.instance.Init(Language.Get(questCompleteMessage.Tag, QuestDatabase.Instance[questRequired].Title));
        }

        public EntityData AchievementBuildingType { get { return EntityDatabase.instance[achievementBuildingId]; } }

        /// <summary>
        /// Returns null when the player owns no entity of the building type. Because nothing is
        /// cached in that case, the lookup runs again on the next call. Once found, the view is
        /// created a single time and reused.
        /// </summary>
        public EntityView AchievementBuilding
        {
            get
            {
                if (_achievementBuildingView != null)
                    return _achievementBuildingView;

                if (_achievementBuildingEntity == null)
                {
                    _achievementBuildingEntity = this.Player.Entities.GetEntity(EntityDatabase.instance[achievementBuildingId]);

                    if (_achievementBuildingEntity == null) { return null; }
                }
                _achievementBuildingView = _achievementBuildingEntity.ViewObjectCreate();
                return _achievementBuildingView;
            }
        }

        /// <summary>
        /// Serialized list; each element's index is its key in the saved JSON.
        /// </summary>
        [SerializeField]
        List<Achievement> achivements;
        public List<Achievement> Achivements
        {
            get
            {
                // Lazily creates an empty list so callers and the loops below never see null.
                if (achivements == null)
                    achivements = new List<Achievement>();
                return achivements;
            }
            set { achivements = value; }
        }
        [HideInInspector]
        public bool achievementsLoaded = false;

        /// <summary>
        /// Exposes the private gotReward event, which Awake feeds from every achievement in the
        /// list.
        /// </summary>
        public event Action<Achievement> OnGotReward
        {
            add { gotReward += value; }
            remove { gotReward -= value; }
        }

        private event Action<Achievement> gotReward;
        /// <summary>
        /// Relays each achievement's own OnGotReward to subscribers of this manager's event.
        /// </summary>
        void Awake()
        {
            for (int n = Achivements.Count - 1; n >= 0; --n)
                Achivements[n].OnGotReward += (_a) => gotReward.Execute(_a);
        }
        Transform _shine;
        /// <summary>
        /// The yield delays the unlock check by one frame after SetupAchievements has run.
        /// </summary>
        IEnumerator Start()
        {
            if (Instance == null)
            {
                Instance = this;
                SetupAchievements();
                yield return null;
                if (IsUnlocked)
                {
                    Notification();
                    // This level-up subscription is attached only when achievements are already
                    // unlocked at this point.
                    Player.OnLevelUp += Notification;
                }
            }

        }


        /// <summary>
        /// Skips null entries. Sets achievementsLoaded, which Deserialize checks before it notifies
        /// or waits for the required quest.
        /// </summary>
        public void SetupAchievements()
        {
            for (int i = 0; i < Achivements.Count; ++i)
                if (Achivements[i] != null)
                    SetupAchievement(Achivements[i]);
            achievementsLoaded = true;
        }
        Action<List<SocialManager.SocialData>> friendAchievementAction;
        /// <summary>
        /// Builds one handler per achievement according to its action type. Most handlers call
        /// SubmitProgress and then Notification when it reports completion.
        /// </summary>
        void SetupAchievement(Achievement achievementData)
        {
            AchievementType type = achievementData.actionType;
            switch (type)
            {
                case AchievementType.Collect:

                    PlayerItemsHandler handler = null;
                    handler = (int id, int count, StatisticTag pStatisticTag) =>
                    {

                        // Non-positive counts and unlisted item ids are ignored. Progress grows by
                        // the gained amount, so gaining 5 of a listed item submits 5.
                        if (count <= 0)
                            return;
                        if (!achievementData.itemIds.Contains(id))
                            return;

                        bool completed = achievementData.SubmitProgress(count);
                        if (completed)
                        {
                            Notification();
                        }
                    };
                    Player.Current.Items.ItemsUpdatedEvent -= handler;
                    Player.Current.Items.ItemsUpdatedEvent += handler;
                    break;
                case AchievementType.Fulfill:

                    Action<TaskManagerBasic, QuestInfo> completeAction = null;
                    completeAction = (_mng, questType) =>
                    {

                        // Each completed quest whose type matches questTypeNeeded adds 1.
                        if (achievementData.questTypeNeeded != questType.type)
                            return;

                        bool completed = achievementData.SubmitProgress(1);
                        if (completed)
                        {
                            Notification();
                        }
                    };

                    TaskManagerBasic.OnGlobalQuestComplete -= completeAction;
                    TaskManagerBasic.OnGlobalQuestComplete += completeAction;
                    break;
                case AchievementType.Destroy:

                    Func<EntityCollectable, bool, bool> handleCollect = null;
                    handleCollect = (c, b) =>
                    {

                        // An empty entitiesIds list accepts any entity, but the category must
                        // always match. Every path returns true.
                        if (achievementData.entitiesIds.Count > 0 && !achievementData.entitiesIds.Contains(c.EntityData.id))
                            return true;

                        if (!achievementData.Category.Contains(c.EntityData.Category))
                            return true;

                        bool completed = achievementData.SubmitProgress(1);
                        if (completed)
                        {
                            Notification();
                        }
                        return true;
                    };

                    EntityCollectable.OnCollect -= handleCollect;
                    EntityCollectable.OnCollect += handleCollect;

                    break;
                case AchievementType.Build:

                    Action<EntityBase, bool> built = null;
                    built = (c, b) =>
                    {

                        // Same filter as the Destroy case, applied to each built entity, adding 1
                        // per build.
                        if (achievementData.entitiesIds.Count > 0 && !achievementData.entitiesIds.Contains(c.EntityData.id))
                            return;

                        if (!achievementData.Category.Contains(c.EntityData.Category))
                            return;

                        bool completed = achievementData.SubmitProgress(1);
                        if (completed)
                        {
                            Notification();
                        }
                    };

                    EntityBuilder.OnGlobalBuilt -= built;
                    EntityBuilder.OnGlobalBuilt += built;

                    break;
                case AchievementType.CollectFrom:

                    Func<EntityProducer, bool> collectFrom = null;
                    collectFrom = (entityProducer) =>
                    {
                        // Requires itemIds to have at least one entry. Progress grows by the Count
                        // of the drop whose item matches itemIds[0], and producers without drops
                        // are skipped.
                        if (!achievementData.Category.Contains(entityProducer.EntityData.Category))
                            return true;

                        if (entityProducer.GetDrop().Length == 0)
                            return true;

                        //problem. This does not support multiple drops
                        EntityDrop findedDrop = entityProducer.GetDrop().ToList().Find(x => achievementData.itemIds[0] == x.AsItem.id);

                        if (findedDrop == null)
                            return true;

                        bool completed = achievementData.SubmitProgress(findedDrop.Count);
                        if (completed)
                        {
                            Notification();
                        }
                        return true;
                    };

                    EntityProducer.OnTryCollect -= collectFrom;
                    EntityProducer.OnTryCollect += collectFrom;

                    break;
                case AchievementType.BuyEntity:


                    Action<EntityBuilder, bool> buy = null;
                    buy = (EntityBuilder entity, bool b) =>
                    {
                        // Filters by entity id, category and the pack's item type against
                        // itemIds[0]. Progress grows by the pack price, so a purchase with price
                        // 50 submits 50.
                        if (achievementData.entitiesIds.Count > 0 && !achievementData.entitiesIds.Contains(entity.EntityData.id))
                            return;

                        if (!achievementData.Category.Contains(entity.EntityData.Category))
                            return;
                        if (entity.Pack.itemType.id != achievementData.itemIds[0])
                            return;

                        bool completed = achievementData.SubmitProgress(entity.Pack.price);
                        if (completed)
                        {
                            Notification();
                        }
                    };

                    EntityBuilder.OnGlobalConfirm -= buy;
                    EntityBuilder.OnGlobalConfirm += buy;

                    break;
                case AchievementType.BuyArea:

                    Action<Area> buyArea = null;
                    buyArea = (Area area) =>
                    {
                        // Every area purchase adds 1, with no filter.
                        bool completed = achievementData.SubmitProgress(1);
                        if (completed)
                        {
                            Notification();
                        }
                    };

                    UIExtendBigAreaInterface.OnGlobalBuyed -= buyArea;
                    UIExtendBigAreaInterface.OnGlobalBuyed += buyArea;
                    break;
                case AchievementType.DayCount:
                    // Runs on each player load. It adds 1 only while the daily building's
                    // BonusPosition exceeds the current progress: BonusPosition 3 with progress 2
                    // submits, while BonusPosition 2 with progress 2 is ignored. If the player has
                    // no daily building, nothing happens.
                    Action<Player, bool> dayChanged = (player, isFirst) =>
                        {

                            EntityDaily dailyBuilding = player.Entities.GetEntity<EntityDaily>();

                            if (dailyBuilding == null || dailyBuilding.BonusPosition <= achievementData.progress)
                                return;

                            bool completed = achievementData.SubmitProgress(1);
                            if (completed)
                            {
                                Notification();
                            }
                        };
                    Player.OnAfterLoaded -= dayChanged;
                    Player.OnAfterLoaded += dayChanged;
                    break;
                case AchievementType.Friend:
                    // Sets progress directly to the friend count without SubmitProgress, and only
                    // when the count is larger, so progress never goes down. It notifies once
                    // maxProgress is positive and has been reached. The field keeps only the most
                    // recently created Friend handler.
                    friendAchievementAction = (socialData) =>
                        {
                            if (socialData.Count <= achievementData.progress) return;

                            achievementData.progress = socialData.Count;

                            if (achievementData.maxProgress > 0 && achievementData.progress >= achievementData.maxProgress)
                                Notification();

                        };
                    SocialManager.OnFriendsLoaded -= friendAchievementAction;
                    SocialManager.OnFriendsLoaded += friendAchievementAction;
                    break;
            }
        }
        /// <summary>
        /// Returns the highest level among achievements that are done but not yet rewarded, or -1
        /// if there are none. For example, done levels 0 (rewarded) and 2 (unrewarded) give 2.
        /// </summary>
        public int GetDoneAchievementLevel()
        {
            int result = -1;
            for (int i = 0; i < Achivements.Count; ++i)
            {
                Achievement achievmnet = Achivements[i];
                if (achievmnet.RewardDone) continue;
                if (!achievmnet.done)
                    continue;

                result = Mathf.Max(result, achievmnet.level);
            }

            return result;
        }
        private event Action achievementReady;
        public event Action OnAchievementReady
        {
            add { achievementReady += value; }
            remove { achievementReady -= value; }
        }

        /// <summary>
        /// Ignored unless the active player is the current one. The first such call unsubscribes
        /// itself whether or not the begun quest matches; it notifies only when that quest is the
        /// required one.
        /// </summary>
        void CheckUnlock(QuestActionsOrder _questActionsOrder)
        {
            if (!Player.Active.IsCurrent())
                return;
            CBQuestManager.OnQuestBegin -= CheckUnlock;
            if (_questActionsOrder.OwnerQuest.id == questRequired)
                Notification();
        }
        /// <summary>
        /// The parameter is ignored; it exists so the method fits the Player.OnLevelUp signature.
        /// </summary>
        public void Notification(Player _dummy = null)
        {
            if (!Player.Active.IsCurrent())
                return;
            // Returns when achievements are locked or the player has no achievement building.
            if (!IsUnlocked || AchievementBuilding == null)
                return;

            int doneLevel = GetDoneAchievementLevel();
            if (doneLevel > -1)
            {
                // Clears any previous bubble before a new one is shown for the current done level.
                Bubbles.Hide(AchievementBuilding.BubbleNode);
                if (achievementsIcons.IsInRange(doneLevel))
                {
                    // Uses iconPrefab when it is set, otherwise a custom bubble. Clicking the
                    // bubble opens UIAchievementInterface.
                    IconBubble bubble = (IconBubble)(iconPrefab != null ? Bubbles.BPrefab(iconPrefab.gameObject) : Bubbles.BCustom(null));
                    bubble.Set(achievementsIcons[doneLevel], () => { GUIManager.Instance.OpenWindow<UIAchievementInterface>(); });
                    Bubbles.ShowCustom(AchievementBuilding.BubbleNode, 1, bubble);
                }
                // The shine is created once under the bubble node and later only toggled on or
                // off.
                if (_shine == null)
                {
                    _shine = Instantiate(Bubbles.GetShine());
                    _shine.SetParent(AchievementBuilding.BubbleNode);
                    _shine.localScale = new Vector3(5f, 4f, 1f);
                    _shine.localPosition = new Vector3(0, -0.3f, 0);
                    _shine.rotation = Quaternion.identity;
                }
                _shine.gameObject.SetActive(true);
                var go = AchievementBuilding.gameObject;
                // Adds an Animation component if one is missing, registers the clip under its own
                // name, enables its state and cross-fades to it.
                var anim = go.GetComponent<Animation>();
                if (anim == null)
                    anim = go.AddComponent<Animation>();

                anim.AddClip(notificationClip, notificationClip.name);
                anim.playAutomatically = false;
                var state = anim[notificationClip.name];
                state.enabled = true;

                anim.CrossFade(notificationClip.name);
                // Fires only in this branch, meaning an unclaimed done achievement exists.
                achievementReady.Execute();
            }
            else
            {
                // The bubble is hidden on BubbleNode, where the branch above shows it.
                Bubbles.Hide(AchievementBuilding.BubbleNode);
                if (_shine != null)
                    _shine.gameObject.SetActive(false);

                // Disables the Animation component rather than removing it, so the done branch can
                // reuse it.
                var go = AchievementBuilding.gameObject;
                var anim = go.GetComponent<Animation>();
                if (anim != null)
                    anim.enabled = false;
            }
        }


        /// <summary>
        /// Returns the short and full names used for this stored module.
        /// </summary>
        public override string GetNameShort()
        {
            return NameShort;
        }

        public override string GetNameFull()
        {
            return NameFull;
        }

        /// <summary>
        /// Detaches the level-up and quest-begin handlers so a destroyed manager is no longer
        /// called.
        /// </summary>
        void OnDestroy()
        {
            Player.OnLevelUp -= Notification;
            CBQuestManager.OnQuestBegin -= CheckUnlock;
        }
        /// <summary>
        /// Removes CheckUnlock so the += in Deserialize does not stack on a subscription left by an
        /// earlier load.
        /// </summary>
        public override void BeforeDeserialize()
        {
            base.BeforeDeserialize();
            CBQuestManager.OnQuestBegin -= CheckUnlock;
        }
        /// <summary>
        /// Keys combine the index and a suffix; achievement 3 is stored as "3_p", "3_l" and "3_r".
        /// Reordering the list would attach saved state to the wrong achievements.
        /// </summary>
        public override JsonObject Serialize()
        {
            JsonObject json = new JsonObject();
            for (int i = 0; i < Achivements.Count; ++i)
            {
                json.Add(i + "_p", Achivements[i].progress);
                json.Add(i + "_l", Achivements[i].level);
                json.Add(i + "_r", Achivements[i].RewardDone);

            }

            return json;
        }

        /// <summary>
        /// Skipped unless the active player is the current one. Missing keys default to 0, 0 and
        /// false.
        /// </summary>
        public override void Deserialize(JsonObject _data)
        {
            if (!Player.Active.IsCurrent())
                return;

            for (int i = 0; i < Achivements.Count; ++i)
            {
                Achivements[i].progress = JSONHelper.Get<int>(_data, i + "_p", 0);
                Achivements[i].level = JSONHelper.Get<int>(_data, i + "_l", 0);
                Achivements[i].RewardDone = JSONHelper.Get<bool>(_data, i + "_r", false);

            }
            // Only after SetupAchievements has run does loading either notify at once or, while
            // the quest gate is still closed, wait for the required quest to begin.
            if (achievementsLoaded)
            {
                if (IsUnlocked)
                    Notification();
                else if (questRequired >= 0)
                    CBQuestManager.OnQuestBegin += CheckUnlock;
            }

        }

    }
}
