/*
 * Tests the game's data layer against the engine: items and storage capacity, payments, saving and
 * reloading, language tables, clocks and speed-up pricing. Most tests first reset the engine
 * (Restart), then build the DataManager scene object with a five-item database (BuildData). Next
 * they may add the storage-extension window (ExtendStorageRequests), then build a Player whose
 * stored parts load over five frames (BuildPlayer). State carries between these steps only through
 * the engine and its scene, so this order matters. Private fields of scene components are filled
 * by reflection through Set.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
    /// <summary>Data, saves, items and money: the Player with its stored parts on a small item database.</summary>
    public class DataTests {
        /// <summary>
        /// Item ids, also used as indices into the database entries in BuildData: entries are added
        /// in this order, so entries[Coins] is the coins item.
        /// </summary>
        const int Coins = 0, Gems = 1, Exp = 2, Wood = 3, Stone = 4;

        /// <summary>
        /// Walks from the runtime type up through its base types, since GetField with Instance does
        /// not return private fields declared on a base class. If no type has the field, info stays
        /// null and SetValue throws, so a misspelled field name fails the test at setup.
        /// </summary>
        static void Set(object target, string field, object value) {
            FieldInfo info = null;
            for (var type = target.GetType(); info == null && type != null; type = type.BaseType)
                info = type.GetField(field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            info.SetValue(target, value);
        }

        /// <summary>
        /// With no argument the engine is reset through Setup.Engine. With a folder a new run
        /// starts on it, which the save test uses to read back what the previous run wrote.
        /// </summary>
        static void Restart(string assets = null) {
            if (assets == null) Setup.Engine(); else Setup.NewRun(assets);
        }

        /// <summary>
        /// SetParent with false keeps the child's local transform values instead of preserving its
        /// world position.
        /// </summary>
        static T Child<T>(GameObject parent, string name) where T : Component {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// ScriptableObject.CreateInstance is used instead of new, as Unity requires for scriptable
        /// objects. The price is in coins, and a weightless item takes no storage place, as the
        /// capacity test shows for coins.
        /// </summary>
        static ItemData NewItem(int id, string name, ItemCategory category, int price, bool weightless) {
            var item = (ItemData)ScriptableObject.CreateInstance(typeof(ItemData));
            item.id = id;
            item.name = name;
            item.Category = category;
            item.BasicPrice = price;
            item.Weightless = weightless;
            return item;
        }

        /// <summary>What the game scene holds for the player: the DataManager (items: a gem is worth 10
        /// coins; two levels) and an AreaManager without zones.</summary>
        static void BuildData() {
            var root = new GameObject("DataManager");
            // The root stays inactive while its fields are assigned. In Unity, Awake and OnEnable
            // run only once the object is active, so they see the wired databases when root is
            // activated at the end.
            root.SetActive(false);
            var manager = root.AddComponent<DataManager>();
            var items = Child<ItemDatabase>(root, "Items");
            // Entries are added in the order of the id constants, so the indices used below match
            // the ids.
            items.entries.AddRange(new DatabaseEntry[] {
                NewItem(Coins, "Coins", ItemCategory.Currency, 1, true),
                NewItem(Gems, "Gems", ItemCategory.Currency, 10, true),
                NewItem(Exp, "Experience", ItemCategory.Currency, 1, true),
                NewItem(Wood, "Wood", ItemCategory.Resource, 10, false),
                NewItem(Stone, "Stone", ItemCategory.Resource, 5, false),
            });
            // Coins are the basic currency prices are counted in, and gems are the bank currency
            // that Payment buys shortages with.
            items.basicCurrency = (ItemData)items.entries[Coins];
            items.bankCurrency = (ItemData)items.entries[Gems];
            items.exp = (ItemData)items.entries[Exp];
            // The DataManager keeps its databases in private fields, so they are set by
            // reflection.
            Set(manager, "itemDatabase", items);
            Set(manager, "entityDatabase", Child<EntityDatabase>(root, "Entities"));
            Set(manager, "questDatabase", Child<QuestDatabase>(root, "Quests"));
            var levels = Child<PlayerExperience>(root, "Levels");
            // The two levels need 20 and 50 experience.
            levels.levels = new[] { new SingleLevedData { experience = 20 }, new SingleLevedData { experience = 50 } };
            Set(manager, "experience", levels);
            root.SetActive(true);
            new GameObject("AreaManager").AddComponent<AreaManager>();
        }

        /// <summary>The Player as the game scene holds it, each stored part in its folder; the items start
        /// with 100 coins and keep resources in one barn of 10 places (5 more a level). Runs the load.</summary>
        static Player BuildPlayer() {
            var go = new GameObject("Player");
            // The same inactive-until-wired order as in BuildData: every part and the Player exist
            // before anything is activated.
            go.SetActive(false);
            var items = Child<PlayerItems>(go, PlayerItems.NameFull);
            // These default items apply to a new profile only: the save test reads 100 coins at
            // first, but 70 (not 100 again) after reloading.
            Set(items, "itemsDefault", new List<Item> { new Item(Coins, 100) });
            // The mask has one bit per ItemCategory value and only the Resource bit is set, so
            // wood and stone share this barn.
            var barn = new PlayerItems.Storage { StorageName = new StringLocale("storage_barn"), CategoryMask = 1 << (int)ItemCategory.Resource };
            // Size is 10 plus 5 per storage level: the upgrade test expects 15 at level 1, and the
            // save test fits 20 at level 2.
            Set(barn, "defaultSize", 10);
            Set(barn, "bonusSize", 5);
            items.Storages = new[] { barn };
            Child<EntitiesController>(go, EntitiesController.NameFull);
            Child<Mimenia.SDK.Quests.AchievementManager>(go, Mimenia.SDK.Quests.AchievementManager.NameFull);
            Child<ClickerSavedata>(go, ClickerSavedata.NameFull);
            Child<CBQuestManager>(go, CBQuestManager.NameFull);
            Child<Population>(go, Population.NameFull);
            Child<Mimenia.SDK.Quests.Tasks>(go, Mimenia.SDK.Quests.Tasks.NameFull);
            Child<AreaSavedata>(go, AreaSavedata.NameFull);
            Child<Mimenia.SDK.SocialPlatforms.SocialManager>(go, Mimenia.SDK.SocialPlatforms.SocialManager.NameFull);
            Child<PlayerData>(go, PlayerData.NameFull);
            var player = go.AddComponent<Player>();
            go.SetActive(true);
            // Five frames are given for the load. Asserting Loaded here makes a slow or failed
            // load fail at setup, not in a later assertion.
            Engine.Frames(5);
            Assert.True(player.Loaded);
            return player;
        }

        /// <summary>The GUI with the storage-extension window; every time the game asks to open it the
        /// request is counted and refused (so the window's contents are not needed).</summary>
        static List<PlayerItems.Storage> ExtendStorageRequests() {
            var gui = new GameObject("GUI");
            gui.SetActive(false);
            gui.AddComponent<GUIManager>();
            var window = Child<UIExtendStorageInterface>(gui, "UIExtendStorageInterface");
            // The window starts inactive, so the game can only open it through its open request.
            window.gameObject.SetActive(false);
            // Only the two buttons the window's fields need are created. Since CanOpen refuses
            // every open, no other contents are ever shown.
            Set(window, "closeButton", Child<Button>(window.gameObject, "close"));
            Set(window, "extendButton", Child<Button>(window.gameObject, "extend"));
            gui.SetActive(true);
            var asked = new List<PlayerItems.Storage>();
            // Each open request records the storage the window would extend, read from its private
            // TargetStorage field. Returning false keeps the window closed. The returned list
            // fills as the game asks, and tests compare it with the barn.
            window.CanOpen += w => {
                asked.Add((PlayerItems.Storage)typeof(UIExtendStorageInterface)
                    .GetField("TargetStorage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w));
                return false;
            };
            return asked;
        }

        [Fact]
        public void JsonHelperReadsTypedValuesWithDefaultsAndForcesMissingParts() {
            // A null object gives the default. A string holding a number converts ("7" reads as
            // 7), an enum reads from its name or its number, and an unconvertible value ("x")
            // gives the default instead of throwing.
            Assert.Equal(5, JSONHelper.Get<int>(null, "x", 5));
            var json = JsonObject.FromJson("{\"n\": 3, \"s\": \"7\", \"f\": 2.5, \"e\": \"Resource\", \"k\": 1, \"bad\": \"x\"}");
            Assert.Equal(3, json.Get("n", 0));
            Assert.Equal(7, json.Get("s", 0));
            Assert.Equal(2.5f, json.Get("f", 0f));
            Assert.Equal(ItemCategory.Resource, json.Get("e", ItemCategory.Currency));
            Assert.Equal(ItemCategory.Resource, json.Get("k", ItemCategory.Currency));
            Assert.Equal(4, json.Get("bad", 4));
            var kept = 9;
            // The ref form leaves the variable unchanged when the key is missing and overwrites it
            // when the key is present.
            JSONHelper.Get(json, "missing", ref kept);
            Assert.Equal(9, kept);
            JSONHelper.Get(json, "n", ref kept);
            Assert.Equal(3, kept);
            // GetForced creates and stores an empty object for a missing key. The second call
            // therefore returns the same instance, and the key appears when the JSON is
            // serialized.
            var sub = JSONHelper.GetForced<JsonObject>(json, "sub");
            Assert.Same(sub, JSONHelper.GetForced<JsonObject>(json, "sub"));
            Assert.Contains("\"sub\":{}", json.ToJson());
        }

        [Fact]
        public void ItemStacksMergeInPlaceAndRewardsScaleAndRound() {
            Restart();
            BuildData();
            var wood = new Item(Wood, 3);
            var list = new List<Item> { wood, new Item(Stone, 1) };
            var adding = new Item(Wood, 2);
            // The added wood merges into the existing stack in place: the same object goes from 3
            // to 5, the added item keeps its own 2, and only coins, which had no stack, is
            // appended, giving 3 entries.
            PlayerItems.AddItemsToListWithoutDuplicates(new List<Item> { adding, new Item(Coins, 5) }, list);
            Assert.Equal(5, (int)wood.Count);
            Assert.Equal(2, (int)adding.Count);
            Assert.Equal(3, list.Count);
            // Item equality compares ids, not counts: wood 1 equals the wood stack of 5.
            Assert.True(new Item(Wood, 1) == wood);
            Assert.False(new Item(Stone, 5) == wood);

            // Counts scale by 3 and round to nearest: wood 0.4 × 3 = 1.2 gives 1, stone 1.6 × 3 =
            // 4.8 gives 5.
            var rewards = new[] { new ItemFloat { id = Wood, Count = 0.4f }, new ItemFloat { id = Stone, Count = 1.6f } }.Convert(3);
            Assert.Equal(new[] { 1, 5 }, System.Array.ConvertAll(rewards, i => (int)i.Count));

            var barn = new PlayerItems.Storage();
            barn.StorageUpgradeItems.Add(new PlayerItems.Storage.UpgradeItemsLevel { Level = 1, UpgradeItems = { new Item(Wood, 2) } });
            barn.StorageUpgradeItems.Add(new PlayerItems.Storage.UpgradeItemsLevel { Level = 3, UpgradeItems = { new Item(Wood, 1), new Item(Stone, 4) } });
            barn.StorageLevel = 4;
            var price = barn.UpgradePrice();
            // Tier 3 counts for levels 3 and 4, tier 1 for levels 1 and 2; the wood of both is one stack.
            Assert.Equal(2, price.Count);
            // Wood is two levels of tier 1 at 2 each (4) plus two levels of tier 3 at 1 each (2).
            // Stone is two levels at 4 each.
            Assert.Equal(2 + 4, (int)price.Find(i => i.id == Wood).Count);
            Assert.Equal(8, (int)price.Find(i => i.id == Stone).Count);
            // With tier 1 not inherited, its wood no longer counts at level 4, leaving tier 3's 2.
            barn.StorageUpgradeItems[0].Inherited = false;
            Assert.Equal(2, (int)barn.UpgradePrice().Find(i => i.id == Wood).Count);
        }

        [Fact]
        public void PlayerItemsAddWithinCapacityAsEachProcessMethodSays() {
            Restart();
            BuildData();
            var asked = ExtendStorageRequests();
            var items = BuildPlayer().Items;
            var barn = items.GetStorage(Wood);
            var updates = new List<(int id, int count, StatisticTag tag)>();
            var firsts = new List<bool>();
            items.ItemsUpdatedEvent += (id, count, tag) => updates.Add((id, count, tag));
            // The last flag records whether this is the first time the item was received.
            items.ItemUpdatedEventEnd += (id, count, o, type, first) => firsts.Add(first);

            // Each successful add raises one update with its own count and tag. Only the first
            // wood add is flagged as a first.
            Assert.True(items.AddItem(Wood, 6, null, StatisticTag.DROP));
            Assert.True(items.AddItem(Wood, 1, null, StatisticTag.DROP));
            Assert.Equal(new[] { (Wood, 6, StatisticTag.DROP), (Wood, 1, StatisticTag.DROP) }, updates);
            Assert.Equal(new[] { true, false }, firsts);
            Assert.Equal(7, barn.CurrentAmount);
            // At 7 of 10 places nothing has asked to extend the barn yet.
            Assert.Empty(asked);

            // 10 places (one more in need): 7 + 5 does not fit, so nothing is added and the upgrade is offered.
            Assert.False(items.CanAddItem(Stone, 5));
            // A refused add changes no count, raises no update (still 2), and asks the GUI once to
            // extend the barn.
            Assert.False(items.AddItem(Stone, 5, null, StatisticTag.DROP));
            Assert.Equal(0, items.ItemCount(Stone));
            Assert.Equal(new[] { barn }, asked);
            Assert.Equal(2, updates.Count);
            // AddItems is all or nothing: stone 1 would fit alone (8), but with wood 4 the total
            // is 12, so neither is added.
            Assert.False(items.AddItems(new List<Item> { new Item(Stone, 1), new Item(Wood, 4) }, null, StatisticTag.DROP));
            Assert.Equal(0, items.ItemCount(Stone));
            Assert.Equal(7, items.ItemCount(Wood));

            // Truncate adds what fits, up to one over the size; once full it adds nothing.
            Assert.True(items.AddItem(Stone, 5, null, StatisticTag.DROP, ProcessMethod.Truncate));
            // From 7, Truncate adds 4 of the 5 stone, reaching 11. The next stone finds the barn
            // at 11 and returns false.
            Assert.Equal(4, items.ItemCount(Stone));
            Assert.False(items.AddItem(Stone, 1, null, StatisticTag.DROP, ProcessMethod.Truncate));
            Assert.Equal(11, barn.CurrentAmount);

            // Weightless currencies take no place; NoCheck ignores the size.
            Assert.True(items.AddItem(Coins, 1000, null, StatisticTag.BUY));
            Assert.True(items.AddItem(Wood, 5, null, StatisticTag.BUY, ProcessMethod.NoCheck));
            // 1000 coins on top of the starting 100 gives 1100, while the barn stays at 11.
            // NoCheck then puts 5 wood into the full barn: 11 + 5 = 16.
            Assert.Equal(1100, (int)items.Coins.Count);
            Assert.Equal(16, barn.CurrentAmount);
        }

        [Fact]
        public void PlayerItemsRemoveOnlyWhatIsHeldAndReportTheShortfall() {
            Restart();
            BuildData();
            ExtendStorageRequests();
            var items = BuildPlayer().Items;
            // Ten wood fill the barn's 10 places.
            items.AddItem(Wood, 10, null, StatisticTag.SYSTEM);
            var updates = new List<int>();
            items.ItemsUpdatedEvent += (id, count, tag) => updates.Add(count);

            // Removing more than is held fails and changes nothing. RemoveItems is all or nothing:
            // wood 2 would succeed alone, but stone is not held, and no update fires for either.
            Assert.False(items.RemoveItem(Wood, 11, null, StatisticTag.RECIPE));
            Assert.Equal(10, items.ItemCount(Wood));
            Assert.False(items.RemoveItems(new List<Item> { new Item(Wood, 2), new Item(Stone, 1) }, null, StatisticTag.RECIPE));
            Assert.Equal(10, items.ItemCount(Wood));
            Assert.Empty(updates);

            // Shortfalls are returned per item: wood 12 - 10 = 2, stone 3 - 0 = 3. Coins are held,
            // so they are left out. When nothing is short the result is null, not an empty list.
            var missing = items.NotEnought(new List<Item> { new Item(Wood, 12), new Item(Stone, 3), new Item(Coins, 50) });
            Assert.Equal(2, missing.Count);
            Assert.Equal(2, (int)missing.Find(i => i.id == Wood).Count);
            Assert.Equal(3, (int)missing.Find(i => i.id == Stone).Count);
            Assert.Null(items.NotEnought(new List<Item> { new Item(Wood, 10) }));

            // What is taken frees its place in the barn.
            Assert.False(items.CanAddItem(Stone, 4));
            Assert.True(items.RemoveItem(Wood, 4, null, StatisticTag.RECIPE));
            Assert.Equal(new[] { -4 }, updates);
            Assert.True(items.CanAddItem(Stone, 4));
        }

        [Fact]
        public void StorageUpgradeTakesItsPriceAndEnlargesTheBarn() {
            Restart();
            BuildData();
            ExtendStorageRequests();
            var items = BuildPlayer().Items;
            var barn = items.GetStorage(Wood);
            // Upgrading from level 0 costs 3 stone.
            barn.StorageUpgradeItems.Add(new PlayerItems.Storage.UpgradeItemsLevel { Level = 0, UpgradeItems = { new Item(Stone, 3) } });
            items.AddItem(Stone, 2, null, StatisticTag.SYSTEM);
            // With only 2 stone the upgrade fails and takes nothing.
            Assert.False(barn.TryUpgrade());
            Assert.Equal(0, barn.StorageLevel);
            Assert.Equal(2, items.ItemCount(Stone));

            items.AddItem(Stone, 4, null, StatisticTag.SYSTEM);
            // With 6 stone the upgrade takes 3 and leaves 3. Level 1 gives Size 10 + 5 = 15, and
            // the barn then holds just the 3 stone.
            Assert.True(barn.TryUpgrade());
            Assert.Equal(1, barn.StorageLevel);
            Assert.Equal(15, barn.Size);
            Assert.Equal(3, items.ItemCount(Stone));
            Assert.Equal(3, barn.CurrentAmount);
        }

        [Fact]
        public void PaymentTakesTheItemsOrBuysTheShortfallWithGems() {
            Restart();
            BuildData();
            ExtendStorageRequests();
            var items = BuildPlayer().Items;
            items.AddItem(Wood, 5, null, StatisticTag.SYSTEM);
            items.AddItem(Gems, 10, null, StatisticTag.SYSTEM);
            var paidDuringRemoval = new List<bool>();
            // Records Payment.DidPaid at every item update, to show it is true while Pay removes
            // the items.
            items.ItemsUpdatedEvent += (id, count, tag) => paidDuringRemoval.Add(Payment.DidPaid);
            var calls = new List<string>();

            // Both items are held, so only the success callback runs: wood goes from 5 to 2, and
            // coins from 100 to 60.
            Payment.Pay(new List<Item> { new Item(Wood, 3), new Item(Coins, 40) }, StatisticTag.RECIPE, () => calls.Add("paid"), () => calls.Add("fail"));
            Assert.Equal(new[] { "paid" }, calls);
            Assert.Equal(2, items.ItemCount(Wood));
            Assert.Equal(60, items.ItemCount(Coins));
            Assert.Equal(new[] { true, true }, paidDuringRemoval);
            Assert.False(Payment.DidPaid);

            // Short of 3 wood (30 coins: 3 gems) and 2 stone (10 coins: 1 gem): bought, not yet taken.
            Assert.Equal(1, Payment.GetHardPrice(new Item(Stone, 1)));
            var need = new List<Item> { new Item(Wood, 5), new Item(Stone, 2) };
            // Held are 2 wood and no stone: 3 + 1 = 4 gems are taken from 10, leaving 6. The
            // bought items are added, so wood reaches 5 and stone 2.
            Payment.PurchaseShortage(need, StatisticTag.RECIPE, () => calls.Add("bought"), () => calls.Add("fail"));
            Assert.Equal("bought", calls[1]);
            Assert.Equal(6, items.ItemCount(Gems));
            Assert.Equal(5, items.ItemCount(Wood));
            Assert.Equal(2, items.ItemCount(Stone));

            // 8 wood more is 8 gems, and only 6 are left: refused, nothing changes.
            Payment.PurchaseShortage(new List<Item> { new Item(Wood, 13) }, StatisticTag.RECIPE, () => calls.Add("bought"), () => calls.Add("fail"));
            // Gems themselves cannot be bought with gems.
            Payment.PurchaseShortage(new List<Item> { new Item(Gems, 7) }, StatisticTag.RECIPE, () => calls.Add("bought"), () => calls.Add("fail"));
            Assert.Equal(new[] { "paid", "bought", "fail", "fail" }, calls);
            Assert.Equal(6, items.ItemCount(Gems));
            Assert.Equal(5, items.ItemCount(Wood));
        }

        [Fact]
        public void PlayerSavesAndAFreshLoadReadsTheSameValues() {
            Restart();
            BuildData();
            ExtendStorageRequests();
            var player = BuildPlayer();
            // No save exists yet, so the profile is new and starts with the default 100 coins.
            Assert.True(player.IsNewProfile);
            Assert.Equal(100, player.Items.ItemCount(Coins));
            player.Items.RemoveItem(Coins, 30, null, StatisticTag.BUY);
            player.Items.AddItem(Wood, 7, null, StatisticTag.SYSTEM);
            player.Items.GetStorage(Wood).StorageLevel = 2;
            player.level = 2;
            // Save writes to the engine's data folder. The restart below runs again on that
            // folder, and the scene objects are rebuilt for the new run.
            player.Save();

            // A new start on the same data folder.
            Restart(Setup.Assets);
            BuildData();
            ExtendStorageRequests();
            var loaded = BuildPlayer();
            Assert.False(loaded.IsNewProfile);
            Assert.Equal(2, loaded.level);
            // The saved coins, not the starting ones again.
            Assert.Equal(70, loaded.Items.ItemCount(Coins));
            Assert.Equal(7, loaded.Items.ItemCount(Wood));
            var barn = loaded.Items.GetStorage(Wood);
            Assert.Equal(2, barn.StorageLevel);
            Assert.Equal(7, barn.CurrentAmount);
            // The level 2 barn has 10 + 2 × 5 = 20 places with 7 used, so 13 stone fit and 14 do
            // not. This shows the storage level was saved with the items.
            Assert.True(loaded.Items.CanAddItem(Stone, 13));
            Assert.False(loaded.Items.CanAddItem(Stone, 14));
            // Wood was shown before: adding it again is not a first.
            var firsts = new List<bool>();
            loaded.Items.ItemUpdatedEventEnd += (id, count, o, type, first) => firsts.Add(first);
            loaded.Items.AddItem(Wood, 1, null, StatisticTag.SYSTEM);
            loaded.Items.AddItem(Stone, 1, null, StatisticTag.SYSTEM);
            // Wood was received in the earlier run, so its first-time flag survived the save.
            // Stone was never received, so it is a first.
            Assert.Equal(new[] { false, true }, firsts);
        }

        /// <summary>
        /// Writes two language tables to a fresh temporary folder: EN has greet and a format
        /// string, while RU has only greet, so it lacks lvl.
        /// </summary>
        class Texts : System.IDisposable {
            /// <summary>
            /// A new folder name every time, so no files from an earlier run are read.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), "game-tests-lang-" + System.Guid.NewGuid().ToString("N"));
            public Texts() {
                Directory.CreateDirectory(Path.Combine(Root, "Language"));
                File.WriteAllText(Path.Combine(Root, "Language", "EN.json"), "{\"greet\": \"Hello\", \"lvl\": \"Level {0}\"}");
                File.WriteAllText(Path.Combine(Root, "Language", "RU.json"), "{\"greet\": \"Privet\"}");
            }
            public void Dispose() {
                // The texts stay loaded in Language: back to the repository's table for the other tests.
                Engine.Start(Setup.Assets);
                Language.SwitchLanguage(LanguageCode.EN);
                Directory.Delete(Root, true);
            }
        }

        [Fact]
        public void LanguageShowsTheTableTextOrTheKeyAndTellsTheReceivers() {
            Setup.Engine();
            // The using declaration disposes the folder at the end of the test, even when an
            // assertion fails.
            using var texts = new Texts();
            Engine.Start(texts.Root);
            Language.SwitchLanguage(LanguageCode.EN);
            var shown = new GameObject("title").AddComponent<Text>();
            shown.gameObject.AddComponent<UILocale>().LocaleTag = "greet";
            var hidden = new GameObject("hidden").AddComponent<Text>();
            hidden.gameObject.AddComponent<UILocale>().LocaleTag = "greet";
            // The hidden receiver got the EN text while active and is turned off before the
            // switch.
            hidden.gameObject.SetActive(false);
            Assert.Equal("Hello", shown.text);
            // Arguments are formatted into the table text: "Level {0}" with 3.
            Assert.Equal("Level 3", Language.Get("lvl", 3));
            // A key missing from the table comes back as the key itself.
            Assert.Equal("no_such_key", Language.Get("no_such_key"));

            Language.SwitchLanguage(LanguageCode.RU);
            Assert.Equal(LanguageCode.RU, Language.CurrentLanguage);
            Assert.Equal("Privet", shown.text);
            // The switch updates only active receivers, so the inactive one keeps the old text.
            Assert.Equal("Hello", hidden.text);
            // RU has no lvl, so the key comes back instead of the EN text.
            Assert.Equal("lvl", Language.Get("lvl"));
            // A receiver turned on later catches up.
            hidden.gameObject.SetActive(true);
            Assert.Equal("Privet", hidden.text);
        }

        [Fact]
        public void ClocksMoveWithTheEnginesTime() {
            Setup.Engine();
            var start = Clocks.UnixTime;
            Clocks.totalTimeInGame = 100;
            Engine.Wait(90);
            // Ninety seconds of engine time move both clocks by about 90; the ranges allow a
            // second either way.
            Assert.InRange(Clocks.time - start, 89, 91);
            Assert.InRange(Clocks.totalTimeInGame, 189, 191);
            // A restarted engine starts its time at zero again; the clock does not go back.
            var before = Clocks.UnixTime;
            Setup.Engine();
            Engine.Wait(1);
            // Unix time keeps counting across the restart instead of falling back with the
            // engine's time.
            Assert.InRange(Clocks.UnixTime - before, 0, 2);
            // 3725 s is 1 h 2 min 5 s, and 90061 s is one day plus 3661 s. The float overload
            // shows minutes and seconds, and 0.2 shows as 00:01.
            Assert.Equal("01:02:05", Clocks.SecToTime(3725L));
            Assert.Equal("1d 01:01:01", Clocks.SecToTime(90061L));
            Assert.Equal("00:01", Clocks.SecToTime(0.2f));
        }

        [Fact]
        public void SpeedUpCostsAGemPerStartedFiveMinutesAfterAFreeMinute() {
            // Up to 60 s is free. Above that, the price is one gem per started 300 s: 61 and 300
            // give 1, 301 gives 2, and 3600 s for a Boat quest gives 12.
            Assert.Equal(0, GamePricing.SpeedUpPrice(60L));
            Assert.Equal(1, GamePricing.SpeedUpPrice(61L));
            Assert.Equal(1, GamePricing.SpeedUpPrice(300L));
            Assert.Equal(2, GamePricing.SpeedUpPrice(301L));
            Assert.Equal(12, GamePricing.SpeedUpPrice(3600, Mimenia.SDK.Quests.QuestType.Boat));
        }
    }
}
