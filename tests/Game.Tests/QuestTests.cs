/*
 * Checks the quest, tutorial, achievement and task rules on a player put together in code. World
 * builds a fresh engine and an inactive Data object holding six items, three levels and the
 * databases, which are wired into DataManager by reflection. It then builds a Player with one
 * child object per part and activates it, so the player loads before the test goes on.
 * CollectQuest adds a quest asset to DataManager.quests and gives it an order prefab with one
 * collect-wood stage and a reward step; the tests then hand these quests to the story list. Tests
 * that hook static events unhook them in finally blocks, and Dispose destroys all root objects
 * after each test.
 */
using System.Collections.Generic;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    /// <summary>The rules the quests, tutorials, achievements and tasks rest on, run on a player built as the game builds it.</summary>
    public class QuestTests : System.IDisposable {
        /// <summary>Destroys this test's objects, so their scripts unhook from the game's static events
        /// (OnDisable/OnDestroy) and the next test does not hear them; nothing is saved.</summary>
        public void Dispose() {
            // DestroyImmediate removes the objects at once rather than at the end of a frame, so
            // they are gone before the next test builds its world. The roots are copied into a new
            // list first, so the loop does not walk the collection it is destroying from.
            foreach (var root in new List<GameObject>(Engine.Roots)) Object.DestroyImmediate(root);
        }

        /// <summary>
        /// These ids follow the order in which World adds the items: each item's id is the number
        /// of entries before it, so coins is 0 and plank is 5.
        /// </summary>
        const int Coins = 0, Gems = 1, Exp = 2, Wood = 3, Stone = 4, Plank = 5;

        static void Set(object target, string field, object value) {
            // The field is looked up on the runtime type, public or not. A wrong name, or a
            // private field declared on a base class, makes GetField return null, and the call
            // then throws.
            target.GetType().GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        static T Asset<T>(string name) where T : ScriptableObject {
            // Creates an in-memory ScriptableObject of type T and sets its name; no asset file is
            // involved.
            var asset = (T)ScriptableObject.CreateInstance(typeof(T));
            asset.name = name;
            return asset;
        }

        /// <summary>A fresh engine with the game scene's data (the currencies; wood, plank, and stone from level 3; three
        /// levels), its GUI manager and a player built as its prefab is (the Player over its stored parts), loaded.</summary>
        static Player World(System.Action<Player> beforeWake = null) {
            Setup.Engine();
            // TutorialBase.Active is static, so without this a tutorial left active by an earlier
            // test would still be in it here.
            TutorialBase.Active.Clear();
            var data = new GameObject("Data");
            // The Data object stays inactive while its components are added and wired. Because of
            // this, their Awake and OnEnable run only after every reference below has been set.
            data.SetActive(false);
            var items = data.AddComponent<ItemDatabase>();
            foreach (var (name, category) in new[] { ("coins", ItemCategory.Currency), ("gems", ItemCategory.Currency),
                         ("experience", ItemCategory.Currency), ("wood", ItemCategory.Resource), ("stone", ItemCategory.Resource),
                         ("plank", ItemCategory.Resource) }) {
                var item = Asset<ItemData>(name);
                // Stone costs 8 and every other item costs 5. The task test divides by these
                // prices.
                item.id = items.entries.Count; item.Category = category; item.BasicPrice = name == "stone" ? 8 : 5;
                // Only stone is locked until level 3. This keeps it out of level-1 tasks in the
                // task test.
                item.Level = name == "stone" ? 3 : 0;
                item.Weightless = category == ItemCategory.Currency;
                items.entries.Add(item);
            }
            // Points the coin, gem and experience slots at entries 0, 1 and 2 by index.
            items.basicCurrency = items[Coins]; items.bankCurrency = items[Gems]; items.exp = items[Exp];
            var questDb = data.AddComponent<QuestDatabase>();
            var levels = data.AddComponent<PlayerExperience>();
            // Three empty level records. The tests set player.level directly rather than earning
            // levels.
            levels.levels = new[] { new SingleLevedData(), new SingleLevedData(), new SingleLevedData() };
            var manager = data.AddComponent<DataManager>();
            Set(manager, "itemDatabase", items);
            Set(manager, "entityDatabase", data.AddComponent<EntityDatabase>());
            Set(manager, "questDatabase", questDb);
            Set(manager, "experience", levels);
            data.AddComponent<AreaManager>();
            new GameObject("GUI").AddComponent<Mimenia.SDK.GUI.GUIManager>();
            data.SetActive(true);

            var group = new GameObject("Group");
            var playerObject = new GameObject("Player");
            // The Player object is also created inactive. This lets every part, and any change
            // beforeWake makes, be in place before the player and its parts wake and load.
            playerObject.SetActive(false);
            playerObject.transform.SetParent(group.transform, false);
            var player = playerObject.AddComponent<Player>();
            // Adds a child object named after the part under the player and returns the component
            // placed on it.
            T Part<T>(string folder) where T : Component {
                var go = new GameObject(folder);
                go.transform.SetParent(playerObject.transform, false);
                return go.AddComponent<T>();
            }
            Part<EntitiesController>("Entities");
            Part<PlayerItems>("Items").Storages = new[] { new PlayerItems.Storage() };
            Part<AchievementManager>("Achievements");
            Part<ClickerSavedata>("Clickers");
            Part<CBQuestManager>("Quests");
            Part<Population>("Population");
            Part<Tasks>("Tasks");
            Part<AreaSavedata>("Zones");
            Part<Mimenia.SDK.SocialPlatforms.SocialManager>("SocialManager");
            Part<PlayerData>("Custom Data");
            // Runs while the player is still inactive, so the hook can set data, such as an
            // achievement list, that a part reads when it wakes.
            beforeWake?.Invoke(player);
            playerObject.SetActive(true);
            // Five frames give the player time to load. The assert stops the test here if loading
            // did not finish.
            Engine.Frames(5);
            Assert.True(player.Loaded);
            return player;
        }

        /// <summary>A quest as the editor makes one: its order prefab (kept under an inactive holder, so it never runs)
        /// with one stage whose objective is to collect wood, followed by the reward-claim step.</summary>
        static QuestData CollectQuest(string name, int level, int wood, int rewardCoins, params QuestData[] required) {
            var quest = Asset<QuestData>(name);
            // The quest's id is its index in DataManager.quests, so quests made in one test get
            // ids 0, 1, 2 in the order they are created.
            quest.id = DataManager.quests.entries.Count;
            DataManager.quests.entries.Add(quest);
            quest.Category = QuestCategory.Story;
            quest.Level = level;
            // With no quests passed in, the params array is empty and the quest requires nothing.
            quest.RequiredQuests = required;
            quest.Reward = new[] { new Item(Coins, rewardCoins) };
            // The order prefab sits under an inactive holder, so its components never wake as a
            // template.
            var holder = new GameObject("prefabs");
            holder.SetActive(false);
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            var order = go.AddComponent<QuestActionsOrder>();
            order.OwnerQuest = quest;
            var stage = go.AddComponent<QuestActions>();
            stage.OwnerQuest = quest;
            var collect = stage.AddStage<QuestLogicCollect>();
            // The objective is a number of wood (id 3), counted as collected items.
            collect.Item = new Item(Wood, wood);
            collect.QuestKind = QuestLogicCollect.Kind.Collect;
            stage.AddStage<QuestActionPutReward>();
            // The logic list is set by reflection so that the collect objective is the stage's
            // only logic entry.
            Set(stage, "logic", new QuestLogic[] { collect });
            order.Acts.Add(stage);
            Set(quest, "order", order);
            return quest;
        }

        static int Count(Player player, int id) => player.Items.ItemCount(id);

        [Fact]
        public void QuestStartsOnlyWhenLevelAndRequiredQuestsAllowIt() {
            var player = World();
            var first = CollectQuest("first", 1, 2, 10);
            var second = CollectQuest("second", 1, 2, 10, first);
            var high = CollectQuest("high", 2, 2, 10);
            var story = player.Quests.QuestsStory;
            // The quests are listed as high, second, first. Only first starts, although it is
            // listed last, so position in the list does not decide which quest starts.
            story.quests = new[] { high, second, first };
            story.MaxActive = 3;
            // Pending is turned off for the list and for each quest, so IsPlaying shows a started
            // quest right after IsEnabled is set.
            story.UseQuestPending = false;
            foreach (var quest in story.quests) quest.UsePending = false;
            player.Quests.IsEnabled = true;
            Assert.True(player.Quests.IsPlaying(first));
            Assert.False(player.Quests.IsPlaying(second));  // needs "first" done
            Assert.False(player.Quests.IsPlaying(high));    // needs level 2

            // Finishing "first" (objective done, reward claimed) lets the quest that required it start.
            player.Items.AddItem(Wood, 2, null, StatisticTag.Quest);
            // Two wood meet the objective of 2, so this claim succeeds.
            Assert.True(player.Quests.GetReward(player.Quests.GetActive(first)));
            // The half-second wait gives the manager frames to finish the first quest and start
            // the one that required it.
            Engine.Wait(0.5f);
            Assert.True(player.Quests.IsComplete(first));
            Assert.True(player.Quests.IsPlaying(second));
            Assert.False(player.Quests.IsPlaying(high));

            // At level 2 a gain of experience makes the manager look again, and the level-bound quest starts.
            player.level = 2;
            player.Items.AddItem(Exp, 10, null, StatisticTag.Quest);
            Assert.True(player.Quests.IsPlaying(high));
            Assert.False(player.Quests.IsPlaying(first));   // a completed quest is not offered again
        }

        [Fact]
        public void ObjectiveCompletesOnItsEventAndTheRewardIsPaidOnce() {
            var player = World();
            // The objective is 3 wood and the reward is 50 coins.
            var quest = CollectQuest("wood", 1, 3, 50);
            player.Quests.QuestsStory.quests = new[] { quest };
            player.Quests.QuestsStory.UseQuestPending = false;
            quest.UsePending = false;
            player.Quests.IsEnabled = true;
            var order = player.Quests.GetActive(quest);
            var claimed = 0;
            // Counts claim events. OnQuestClaimed is static, so the handler is removed in finally
            // rather than left for later tests.
            System.Action<QuestData, List<Item>> onClaim = (q, r) => claimed++;
            CBQuestManager.OnQuestClaimed += onClaim;
            try {
                // Records the coin balance before any reward, so later checks compare against it
                // rather than a fixed starting amount.
                var coins = Count(player, Coins);
                player.Items.AddItem(Wood, 2, null, StatisticTag.Quest);
                Assert.False(order.Active.IsComplete());
                Assert.False(player.Quests.GetReward(order));   // not done yet: nothing paid
                // AllDone counts quests whose objective is met; with 2 of 3 wood it is still 0.
                Assert.Equal(0, player.Quests.AllDone());

                player.Items.AddItem(Wood, 1, null, StatisticTag.Quest);
                player.Items.AddItem(Wood, 4, null, StatisticTag.Quest); // the event repeats after completion
                // The total is now 7 wood against a goal of 3. Even so, AllDone is 1 and exactly
                // one reward is pending.
                Assert.True(order.Active.IsComplete());
                Assert.Equal(1, player.Quests.AllDone());
                Assert.Single(player.Quests.GetRewardsPending());

                Assert.True(player.Quests.GetReward(order));
                Assert.True(player.Quests.GetReward(order));    // a second claim pays nothing more
                // Both claims returned true, but the coins rose by 50 only once and the claim
                // event fired once.
                Assert.Equal(coins + 50, Count(player, Coins));
                Assert.Equal(1, claimed);

                Engine.Wait(0.5f);
                Assert.True(player.Quests.IsComplete(quest));
                Assert.Null(player.Quests.GetActive(quest));
                // A destroyed Unity object converts to false, so this checks that the running
                // order was destroyed.
                Assert.False(order);                            // the running copy is gone
                player.Items.AddItem(Wood, 5, null, StatisticTag.Quest);
                Engine.Wait(0.5f);
                // Five more wood after completion pays nothing: coins stay at the start plus 50.
                Assert.Equal(coins + 50, Count(player, Coins));
                Assert.Equal(1, claimed);
            } finally {
                CBQuestManager.OnQuestClaimed -= onClaim;
            }
        }

        [Fact]
        public void TutorialRunsItsStagesInOrderAndStopsOnce() {
            var player = World();
            // Stages run in sequence: a pause, then a parallel stage with two branches (a pause,
            // and a one-second wait), then a step that gives 7 wood.
            var tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
            var first = tutorial.AddStage<TutorialActionPause>();
            var both = tutorial.AddStage<TutorialParallel>();
            var left = both.AddStage<TutorialPrefab>();
            var leftStep = left.AddStage<TutorialActionPause>();
            var right = both.AddStage<TutorialPrefab>();
            right.AddStage<TutorialActionWait>().Seconds = 1;
            var give = tutorial.AddStage<TutorialActionGiveItem>();
            give.Items = new[] { new Item(Wood, 7) };
            var stops = 0;
            var globalStops = 0;
            // This instance event needs no removal, because Dispose destroys the tutorial's
            // object.
            tutorial.OnStopEvent += c => stops++;
            // The global stop event is static and fires for any tutorial, so the handler counts
            // only this one and is removed in finally.
            System.Action<TutorialBase> onGlobal = t => { if (t == tutorial) globalStops++; };
            TutorialBase.OnGlobalStopEvent += onGlobal;
            try {
                tutorial.Begin();
                Assert.Contains(tutorial, TutorialBase.Active);
                Assert.Same(first, tutorial.Stage);
                Assert.False(both.IsPlaying);

                first.Complete();
                Assert.True(both.IsPlaying);
                Assert.True(leftStep.IsPlaying);
                Assert.True(right.IsPlaying);                  // branches run side by side

                leftStep.Complete();
                Assert.True(left.IsComplete);
                Assert.True(both.IsPlaying);                   // waits for every branch
                Assert.Equal(0, Count(player, Wood));

                // 1.2 s covers the right branch's 1 s wait, with some margin for frame timing.
                Engine.Wait(1.2f);                              // the right branch's wait ends
                Assert.True(both.IsComplete);
                Assert.Equal(7, Count(player, Wood));           // the last stage ran, once
                Assert.False(tutorial.IsPlaying);
                Assert.DoesNotContain(tutorial, TutorialBase.Active);
                Assert.Equal(1, stops);
                Assert.Equal(1, globalStops);

                // Stopping the tutorial after it has ended, and completing its first stage again,
                // raise no second stop and give no more wood.
                tutorial.Stop();
                first.Complete();
                Assert.Equal(1, stops);
                Assert.Equal(7, Count(player, Wood));
            } finally {
                TutorialBase.OnGlobalStopEvent -= onGlobal;
            }
        }

        [Fact]
        public void TutorialSkipsAStageDoneBeforeItsTurnAndRunsTheNext() {
            var player = World();
            var tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
            var first = tutorial.AddStage<TutorialActionPause>();
            var done = tutorial.AddStage<TutorialActionPause>();
            tutorial.AddStage<TutorialActionGiveItem>().Items = new[] { new Item(Wood, 7) };
            tutorial.Begin();
            // The second pause is completed while the first is still running.
            done.Complete();                                    // done before its turn
            first.Complete();
            Assert.Equal(7, Count(player, Wood));               // the stage after it still runs
            Assert.False(tutorial.IsPlaying);
        }

        [Fact]
        public void AchievementLevelsUpAndPaysEachLevelOnce() {
            // Two levels with wood as the only counted item: 3 wood pays 10 coins, and 5 wood pays
            // 1 gem.
            var achievement = new Achievement {
                name = "lumberjack", actionType = AchievementType.Collect, itemIds = new List<int> { Wood },
                levels = new List<AchievementLevel> {
                    new AchievementLevel { goal = 3, reward = new[] { new Item(Coins, 10) } },
                    new AchievementLevel { goal = 5, reward = new[] { new Item(Gems, 1) } },
                }
            };
            // The list is set through beforeWake, on the inactive manager found with
            // includeInactive set to true, so the manager already has it when it wakes.
            var player = World(p => p.GetComponentInChildren<AchievementManager>(true).Achivements = new List<Achievement> { achievement });
            var rewarded = 0;
            player.Achievements.OnGotReward += a => rewarded++;
            var coins = Count(player, Coins);

            // These 5 coins are why the later check expects coins + 15: 5 are added here and 10
            // come from the first level's reward.
            player.Items.AddItem(Coins, 5, null, StatisticTag.Quest);       // other items don't count
            player.Items.AddItem(Wood, 2, null, StatisticTag.Quest);
            Assert.False(achievement.done);
            Assert.False(achievement.GetReward());
            // The wood total is now 4, which passes the first goal of 3.
            player.Items.AddItem(Wood, 2, null, StatisticTag.Quest);
            Assert.True(achievement.done);
            // The result is 0 while the first level waits to be claimed, and -1 after the claim,
            // when nothing is left to claim.
            Assert.Equal(0, player.Achievements.GetDoneAchievementLevel());

            Assert.True(achievement.GetReward());
            Assert.False(achievement.GetReward());                           // level 2 is not reached yet
            Assert.Equal(coins + 15, Count(player, Coins));
            // After the claim, level is 1 and the target moves to the second goal, 5.
            Assert.Equal(1, achievement.level);
            Assert.Equal(5, achievement.maxProgress);
            Assert.Equal(-1, player.Achievements.GetDoneAchievementLevel());

            // One more wood makes 5, the second goal. Its gem is paid and RewardDone is set.
            player.Items.AddItem(Wood, 1, null, StatisticTag.Quest);
            Assert.True(achievement.GetReward());
            Assert.Equal(1, Count(player, Gems));
            Assert.True(achievement.RewardDone);
            // Ten more wood after the last level pays nothing. The reward handler ran twice, once
            // for each level.
            player.Items.AddItem(Wood, 10, null, StatisticTag.Quest);
            Assert.False(achievement.GetReward());
            Assert.Equal(1, Count(player, Gems));
            Assert.Equal(2, rewarded);

            // The save keeps the level reached and the finished flag.
            var saved = player.Achievements.Serialize();
            // The saved keys start with the achievement's index, 0: "0_l" holds level 2 and "0_r"
            // holds the finished flag.
            Assert.Equal(2, saved.Get("0_l", 0));
            Assert.True(saved.Get("0_r", false));
        }

        [Fact]
        public void TaskIsSizedByTheTaskDatabaseFormulas() {
            var player = World();
            var tasks = new GameObject("Tasks").AddComponent<TaskDatabase>();
            // At level 1 the task price is 100 × 1 = 100 and the size is min(1, 2) = 1. At level 3
            // the price is 300 and the size is min(3, 2) = 2.
            tasks.Settings.Add(new TaskDatabase.CategorySettings {
                Category = QuestType.Citizen,
                TaskPrice = new Expression("100 * L"),
                TaskSize = new Expression("min(L, 2)"),
                TaskPositionsMax = new Expression("3"),
                TaskPositionPrice = new Expression("P * 2"),
                TaskItemCount = new Expression("PF * S / (SF * P)"),
                ItemDropProbability = new Expression("-1"),
                RewardSize = new Expression("1"),
                RewardPositionsMax = new Expression("1"),
                RewardPositionPrice = new Expression("P * 3"),
                RewardItemCount = new Expression("P"),
                CurrencyRewards = new List<TaskDatabase.CurrencyReward> {
                    new TaskDatabase.CurrencyReward { Type = Coins, PriceFormula = new Expression("C * P") },
                    new TaskDatabase.CurrencyReward { Type = Exp, PriceFormula = new Expression("C") },
                },
            });
            var generator = Asset<TaskData>("citizen");
            generator.Category = QuestType.Citizen;
            // Stone is weighted 100 against 1 for wood and for plank. That makes the level-1
            // checks meaningful: stone stays out because of its level, not by chance.
            foreach (var item in new[] { Wood, Plank, Stone })
                generator.RequestList.SourceList.Add(new TaskData.WeightedItems {
                    Weight = item == Stone ? 100 : 1,
                    Items = new List<TaskData.TagItem> { new TaskData.TagItem { Item = ItemDatabase.instance[item] } } });
            tasks.entries.Add(generator);

            // Level 1: size 1 gives one position; stone (level 3), however heavy, is not asked yet. The price 100
            // goes to that one item at 2 * 5 a piece, and the coins are the asked items' worth.
            for (int i = 0; i < 3; i++) {
                var first = player.Tasks.AddQuest(generator);
                Assert.Contains(first, player.Tasks.ActiveQuests);
                var asked = Assert.Single(first.tasks);
                Assert.NotEqual(Stone, asked.itemID);
                Assert.Equal(10, asked.itemCount);
                // With the level-1 settings, the rewards are exactly 50 coins and 10 experience,
                // and no item reward.
                Assert.Equal(new[] { (Coins, 50), (Exp, 10) }, first.rewards.ConvertAll(r => (r.itemID, r.itemCount)).ToArray());
            }

            // Level 3: size 2 takes two of the three items, and the price 300 is split between them.
            player.level = 3;
            var task = player.Tasks.AddQuest(generator);
            Assert.Equal(2, task.tasks.Count);
            Assert.NotEqual(task.tasks[0].itemID, task.tasks[1].itemID);
            var worth = 0;
            foreach (var asked in task.tasks) {
                var price = ItemDatabase.instance[asked.itemID].BasicPrice;
                // Worked example: for wood or plank at 5, 300 / (2 × 5 × 2) = 15. For stone at 8,
                // 300 / 32 = 9.375, which rounds to 9.
                Assert.Equal(Mathf.RoundToInt(300f / (2 * price * 2)), asked.itemCount);
                worth += asked.itemCount * price;
            }
            // The coin reward equals the total basic price of the asked items. For example, 15
            // wood and 9 stone give 75 + 72 = 147.
            Assert.Equal(worth, task.rewards.Find(r => r.itemID == Coins).itemCount);

            // A certain drop adds a reward item, as many as its reward price: plank at 5 * 3.
            tasks.Settings[0].ItemDropProbability = new Expression("1");
            generator.RewardList.SourceList.Add(new TaskData.WeightedItems {
                Items = new List<TaskData.TagItem> { new TaskData.TagItem { Item = ItemDatabase.instance[Plank] } } });
            // With a drop probability of 1, a reward item is added. Plank's reward position price
            // is 5 × 3 = 15, and RewardItemCount P makes that 15 planks.
            Assert.Equal(15, player.Tasks.AddQuest(generator).rewards.Find(r => r.itemID == Plank).itemCount);
        }
    }
}
