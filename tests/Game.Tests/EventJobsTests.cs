/*
 * Drives the event features end to end through the text command runner. Each test boots a game,
 * sends tap, click, drag, frames and wait commands to Start.Program.Run, then asserts on player
 * state and on the text and visibility of GUI objects found by path. Every test calls Boot first
 * and ends with Engine.Quit. The Bigfoot test also quits, starts a new run over Setup.Assets and
 * boots again in between. Map taps and drag targets are given as x and z world coordinates, so
 * each pair of numbers locates an entity on the map.
 */
using System;
using System.IO;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
    /// <summary>The event jobs (tourists, trader, pets, grot, daily bonus, winter, repairs, roulette, bigfoot) run
    /// from the start as a player runs them: taps on the map, clicks on windows, waits.</summary>
    public class EventJobsTests {
        /// <summary>
        /// The runner's output is thrown away, so this Run returns nothing and the tests check
        /// state and GUI text directly.
        /// </summary>
        static readonly TextWriter Screen = TextWriter.Null;

        /// <summary>
        /// Every test starts here. It fails at once if the player did not load within the 20
        /// waited, rather than failing later on a missing window.
        /// </summary>
        static void Boot() {
            Setup.Engine();
            Start.Program.Boot();
            // Run the engine long enough for the load and the first frames before anything is
            // tapped.
            Engine.Wait(20);
            Assert.True(Player.Current.Loaded);
        }

        static void Run(params string[] commands) {
            foreach (var command in commands)
                Start.Program.Run(command, Screen);
        }

        /// <summary>
        /// Unlike Shown, this does not check for null: if Engine.Find gives null for the path, the
        /// test fails with an exception here rather than on an assertion.
        /// </summary>
        static string Text(string path) => Engine.Find(path).GetComponent<Text>().text;

        /// <summary>
        /// A missing object counts as hidden. activeInHierarchy is also false when any parent is
        /// inactive, so a window's children read as hidden once the window closes.
        /// </summary>
        static bool Shown(string path) {
            var go = Engine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        [Fact]
        public void TheDailyBonusIsTakenOnceADay() {
            Boot();
            // The map tap opens the daily window, and the three frames let its GUI build before
            // its text is read.
            Run("tap 2.5 13.5", "frames 3");
            Assert.True(Shown("GUI/UIDailyBonus/Take/TakeButton"));
            Assert.Equal("Take your daily bonus!", Text("GUI/UIDailyBonus/Description"));

            Run("click GUI/UIDailyBonus/Take/TakeButton", "wait 3");
            Assert.False(Shown("GUI/UIDailyBonus"));
            // 500 starting coins plus the 60-coin first bonus give 560.
            Assert.Equal(560, (int)Player.Current.Items.Coins.Count);
            Assert.Equal("560", Text("GUI/HUD/Coins/Count"));

            // A second tap on the same day must reopen the window without its take button. That is
            // why the close button, not the take button, is used next, and the coins stay at 560.
            Run("tap 2.5 13.5", "frames 3");
            Assert.False(Shown("GUI/UIDailyBonus/Take/TakeButton"));
            Run("click GUI/UIDailyBonus/closeButton", "wait 3");
            Assert.Equal(560, (int)Player.Current.Items.Coins.Count);
            Engine.Quit();
        }

        /// <summary>A daily that resets on a missed day and starts with an intro list (1, 2, 3 gems) gives each intro
        /// bonus on its day, the last one too, and then goes on with the default list.</summary>
        [Fact]
        public void TheDailyIntroListGivesItsLastBonusBeforeTheDefaultList() {
            Boot();
            // EditorDeserialize sets Logic 1 and a three-entry intro list, each entry giving a
            // Count of 1, 2 and 3 of item 1.
            var daily = Player.Current.Entities.GetEntity<EntityDaily>();
            daily.EditorDeserialize("{\"Logic\": 1, \"bonusListIntro\": [{\"id\": 1, \"Count\": {\"formula\": \"1\"}}, " +
                "{\"id\": 1, \"Count\": {\"formula\": \"2\"}}, {\"id\": 1, \"Count\": {\"formula\": \"3\"}}]}");
            // Its save read back on the day it was made, with the intro list in use.
            var saved = daily.Serialize();
            saved["in"] = true;
            // Cleared before Deserialize, so the save is read as belonging to the current day.
            Player.Current.IsDateChanged = false;
            daily.Deserialize(saved);

            // Day 1 takes without a skip; days 2 to 4 each move the daily on by one day before the
            // tap, so four bonuses are taken: three intro ones and one from the default list.
            for (int day = 1; day <= 4; day++) {
                if (day > 1) daily.SkipToNextDay(true);
                Run("tap 2.5 13.5", "frames 3", "click GUI/UIDailyBonus/Take/TakeButton", "wait 3");
            }
            // 1 + 2 + 3 gems, then the default list's first bonus: 60 coins.
            Assert.Equal("26", Text("GUI/HUD/Gems/Count"));
            // Coins go from 500 to 560 only through the fourth take, which shows the intro list
            // ran out after exactly three days.
            Assert.Equal("560", Text("GUI/HUD/Coins/Count"));
            Engine.Quit();
        }

        [Fact]
        public void TheGrotEatsWhatItAskedForAndPays() {
            Boot();
            // The grot's quest comes at level 2: it hands the grot its first premade order.
            Assert.False(Player.Current.Quests.IsPlaying(QuestDatabase.Instance[500]));
            // At level 1 the grot gives no order, so its window does not open.
            Run("tap 4.5 14.5", "frames 3");
            Assert.False(Shown("GUI/UIFeedGrot"));
            Player.Current.Items.AddItem(2, 20, null, Mimenia.SDK.Plugins.StatisticTag.QUEST);
            // The wait lets the level-up dialog appear; its first button closes it and completes
            // the level change that starts quest 500.
            Run("wait 3", "click GUI/UIDialog/Buttons/Button 0", "frames 3");
            Assert.Equal(2, Player.Current.level);
            Assert.True(Player.Current.Quests.IsPlaying(QuestDatabase.Instance[500]));
            Run("tap 4.5 14.5", "frames 3");
            // Six held against two asked for.
            Assert.Equal("6/2", Text("GUI/UIFeedGrot/Item/Count"));

            // Dropping the item onto the grot's own map point feeds it; the 10 waited let the
            // eating finish and the pay arrive.
            Run("drag GUI/UIFeedGrot/Item 4.5 14.5", "wait 10");
            Assert.False(Shown("GUI/UIFeedGrot"));
            // 6 held minus the 2 eaten leaves 4.
            Assert.Equal(4, Player.Current.Items.ItemCount(5));
            Assert.Equal(700, (int)Player.Current.Items.Coins.Count);   // 500, the level-2 reward 100, the grot 100
            Assert.Equal("700", Text("GUI/HUD/Coins/Count"));
            Assert.Null(Player.Current.Entities.GetEntity<EntityGrot>().Quest);
            Engine.Quit();
        }

        [Fact]
        public void APetIsTamedForItsFoodAndGivesItsDropWhenTamed() {
            Boot();
            var pet = Player.Current.Entities.GetEntity<EntityPet>();
            Assert.True(Shown("Group/Player/Entities/Pet/BBoard/holder"));
            // Item 5 starts at 6, so removing 5 leaves 1 and the window shows 1 of the 2 the fox
            // needs.
            Player.Current.Items.RemoveItem(5, 5, null, Mimenia.SDK.Plugins.StatisticTag.SYSTEM);
            Run("tap 9.5 14.5", "frames 3");
            Assert.Equal("Fox", Text("GUI/UITamePets/PetName"));
            Assert.Equal("1/2", Text("GUI/UITamePets/Items/Item(Clone)/Count"));
            // The ok button stays disabled while any food is short.
            Assert.False(Engine.Find("GUI/UITamePets/okButton").GetComponent<Button>().enabled);

            // The Buy button makes up the missing one, after which the button is enabled.
            Run("click GUI/UITamePets/Items/Item(Clone)/Buy", "frames 3");
            Assert.Equal("2/2", Text("GUI/UITamePets/Items/Item(Clone)/Count"));
            Assert.True(Engine.Find("GUI/UITamePets/okButton").GetComponent<Button>().enabled);
            Run("click GUI/UITamePets/okButton", "frames 3");
            Assert.False(Shown("GUI/UITamePets"));
            // Taming uses both pieces of food, leaving none.
            Assert.Equal(0, Player.Current.Items.ItemCount(5));
            Assert.True(pet.IsRepairing);
            Assert.False(pet.IsRepaired);

            // The pet is repaired after the wait, but its experience is not paid until the next
            // tap collects it.
            Run("wait 25");
            Assert.True(pet.IsRepaired);
            Assert.Equal(0, (int)Player.Current.Items.Experience.Count);
            Run("tap 9.5 14.5", "wait 3");
            Assert.False(pet.IsRepairing);
            Assert.Equal(10, (int)Player.Current.Items.Experience.Count);
            Assert.Equal("10", Text("GUI/HUD/Experience/Count"));
            Engine.Quit();
        }

        [Fact]
        public void RuinsAreRepairedForTheirMaterialsAndTheRepairIsCollected() {
            Boot();
            // Entity 507 is read by ID and cast, so the test fails here if that entity is not an
            // EntityRepairable.
            var ruins = (EntityRepairable)Player.Current.Entities.GetEntityByID(507);
            Run("tap 4.5 9.5", "frames 3");
            Assert.Equal("Repair it with these goods?", Text("GUI/UIRepairBoatInterface/Question"));

            Run("click GUI/UIRepairBoatInterface/Upgrade", "frames 3");
            Assert.False(Shown("GUI/UIRepairBoatInterface"));
            // Upgrade pays the ruins' materials, which lowers items 3 and 4 to these counts.
            Assert.Equal(6, Player.Current.Items.ItemCount(3));
            Assert.Equal(7, Player.Current.Items.ItemCount(4));
            Assert.True(ruins.IsRepairing);

            Run("wait 20");
            Assert.True(ruins.IsRepaired);
            // As with the pet, the tap after the repair collects it and pays the experience shown.
            Run("tap 4.5 9.5", "wait 3");
            Assert.False(ruins.IsRepairing);
            Assert.Equal("12", Text("GUI/HUD/Experience/Count"));

            // A repaired building takes taps as any other: no repair window again.
            Run("tap 4.5 9.5", "frames 3");
            Assert.False(Shown("GUI/UIRepairBoatInterface"));

            // The port's data names its own repair window.
            Run("tap 14 4", "frames 3");
            Assert.False(Shown("GUI/UIRepairBoatInterface"));
            Assert.Equal("Repair the port", Text("GUI/UIRepairShip/Title"));
            Assert.Equal("7/5", Text("GUI/UIRepairShip/Items/Item(Clone)/Count"));
            Engine.Quit();
        }

        [Fact]
        public void TheTraderSellsItsStockAndPaysForLoadedGoodsWhenBack() {
            Boot();
            Run("tap 9.5 7.5", "frames 3");
            Assert.Equal("Buy goods from the trader", Text("GUI/UINewFestivalInterface/Header"));
            // A box priced 40 is bought, so coins go from 500 to 460.
            Assert.Equal("40", Text("GUI/UINewFestivalInterface/Items/Box(Clone)/Price"));
            Run("click GUI/UINewFestivalInterface/Items/Box(Clone)", "frames 2");
            Assert.Equal(460, (int)Player.Current.Items.Coins.Count);
            Assert.Equal(2, Player.Current.Items.ItemCount(7));
            Assert.True(Shown("GUI/UINewFestivalInterface/Items/Box(Clone)/Sold"));
            // A second click on the same box is a no-op once it shows Sold.
            Run("click GUI/UINewFestivalInterface/Items/Box(Clone)", "frames 2");
            Assert.Equal(460, (int)Player.Current.Items.Coins.Count);   // a sold box sells nothing more

            // Sell: an empty slot is loaded with three wood from the barn, then the trader leaves with them.
            Run("click GUI/UINewFestivalInterface/Tabs/Tab 1", "frames 2",
                "click GUI/UINewFestivalInterface/Items/Box(Clone)", "frames 2",
                "click GUI/UINewStorage/Items/Item(Clone)", "frames 2",
                "click GUI/UINewStorage/LoadGoods/Up", "click GUI/UINewStorage/LoadGoods/Up");
            Assert.Equal("3/10", Text("GUI/UINewStorage/LoadGoods/Progress/Count"));
            Run("click GUI/UINewStorage/LoadGoods/Send", "frames 2");
            Assert.False(Shown("GUI/UINewStorage"));
            // The loaded slot is now priced at 15, which is paid when the trader comes back.
            Assert.Equal("15", Text("GUI/UINewFestivalInterface/Items/Box(Clone)/Price"));
            Run("click GUI/UINewFestivalInterface/ActionButton", "frames 2");
            Assert.False(Shown("GUI/UINewFestivalInterface"));
            // Three wood leave the barn with the trader.
            Assert.Equal(7, Player.Current.Items.ItemCount(3));
            // Away, a tap shows its trip's time left.
            Run("tap 9.5 7.5", "frames 3");
            Assert.Equal("Trader", Text("GUI/UIProgressInterface/Title"));
            // Read a few frames after the trader leaves, so just under three minutes remain.
            Assert.Equal("02:59", Text("GUI/UIProgressInterface/Time"));
            Assert.True(Shown("GUI/UIProgressInterface/SpeedUpButton(Clone)"));

            // The wait is longer than the 02:59 left, so the trader is back; clicking the loaded
            // box collects its 15, taking coins from 460 to 475.
            Run("wait 185", "tap 9.5 7.5", "frames 3", "click GUI/UINewFestivalInterface/Items/Box(Clone)", "frames 2");
            Assert.Equal(475, (int)Player.Current.Items.Coins.Count);
            Engine.Quit();
        }

        /// <summary>The sleds take an order's goods and come back with its rewards, paid on a tap; then Santa
        /// comes by the sleds with the first order of his list and pays for it. The snowman stands by.</summary>
        [Fact]
        public void TheSledsAndSantaTakeAndPayAnOrder() {
            Boot();
            var items = Player.Current.Items;
            Assert.True(Shown("Group/Player/Entities/Snowman"));
            Assert.Null(Player.Current.Entities.GetEntity<EntitySanta>());
            // The amount is read from the sleds' first order rather than fixed, so the counts
            // below follow the data.
            int need = Player.Current.Entities.GetEntity<EntitySleds>().Tasks[0].tasks[0].itemCount;
            Run("tap 1 1", "wait 1");
            Assert.Equal("6/" + need, Text("GUI/UIOrdersInterface/Detail/Needs/Item(Clone)/Count"));
            // Sending takes the goods at once but pays nothing yet; coins stay at 500.
            Run("click GUI/UIOrdersInterface/Detail/Send", "wait 1");
            Assert.Equal(6 - need, items.ItemCount(5));
            Assert.Equal(500, (int)items.Coins.Count);

            // The sleds come back during the wait, and the tap pays their reward; only more than
            // 500 is checked.
            Run("wait 10", "tap 1 1", "wait 3");
            Assert.True((int)items.Coins.Count > 500);
            var coins = (int)items.Coins.Count;
            var santa = Player.Current.Entities.GetEntity<EntitySanta>();
            Assert.NotNull(santa.Quest);
            Run("tap Group/Player/Entities/Santa", "frames 3");
            // Santa asks for 2 of the same item, of which 6 minus need remain.
            Assert.Equal($"{6 - need}/2", Text("GUI/UIMobsInterface/Needs/Items/Item 0/Count"));
            var at = santa.ViewObjectTransform.position;
            // The drop point is Santa's world x and z; the invariant format keeps a dot as the
            // decimal separator whatever the culture.
            Run(FormattableString.Invariant($"drag GUI/UIMobsInterface/Needs/Items/Item 0 {at.x} {at.z}"), "wait 2");
            Assert.Equal(coins + 50, (int)items.Coins.Count);
            // Santa takes 2, leaving 4 minus need, and pays 50 coins.
            Assert.Equal(4 - need, items.ItemCount(5));
            Assert.Null(santa.Quest);
            Engine.Quit();
        }

        /// <summary>Bigfoot stands on the map from the start. Its first session gives no quest (only a load
        /// starts its day's cooldown), so a tap opens no request; after a restart it stands there once more, still
        /// waiting out its day.</summary>
        [Fact]
        public void BigfootStandsOnTheMapAndWaitsItsDayForAQuest() {
            Boot();
            Assert.True(Shown("Group/Player/Entities/Bigfoot"));
            Run("tap 0.5 3.5", "frames 3");
            Assert.False(Shown("GUI/UIMobsInterface"));

            Engine.Quit();
            // A new run over the same assets boots the game again, as after a restart.
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(20);
            // Single also checks that loading does not add a second Bigfoot.
            Assert.Single(Player.Current.Entities.GetEntities<EntityBigfoot>());
            Run("tap 0.5 3.5", "frames 3");
            Assert.False(Shown("GUI/UIMobsInterface"));
            Assert.Null(Player.Current.Entities.GetEntity<EntityBigfoot>().Quest);
            Engine.Quit();
        }

        [Fact]
        public void ATouristAsksAtTheTradeZoneAndPaysForWhatItGets() {
            Boot();
            // Tourists come from level 2.
            Assert.Null(Player.Current.Entities.GetEntity<EntityTourist>());
            Player.Current.Items.AddItem(2, 20, null, Mimenia.SDK.Plugins.StatisticTag.QUEST);
            // The dialog click finishes the level-up to 2, and the 10 waited let a tourist arrive
            // and walk up.
            Run("wait 3", "click GUI/UIDialog/Buttons/Button 0", "wait 10");
            var tourist = Player.Current.Entities.GetEntity<EntityTourist>();
            Assert.NotNull(tourist);
            Assert.Equal(5, tourist.Quest.tasks[0].itemID);
            Assert.True(tourist.IsWaitingForQuest);
            // The tourist must stand within 1.5 of the trade zone point (12.5, 9.5).
            Assert.True(Vector3.Distance(new Vector3(12.5f, 0, 9.5f), tourist.ViewObjectTransform.position) < 1.5f);

            Run("tap Group/Player/Entities/Tourist", "frames 3");
            int need = tourist.Quest.tasks[0].itemCount;
            Assert.Equal("6/" + need, Text("GUI/UIMobsInterface/Needs/Items/Item 0/Count"));
            var at = tourist.ViewObjectTransform.position;
            Run(FormattableString.Invariant($"drag GUI/UIMobsInterface/Needs/Items/Item 0 {at.x} {at.z}"), "frames 3");
            // The tourist shows its joy.
            var joy = Engine.Find("Group/Player/Entities/Tourist/Sprite").GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).shortNameHash;
            Assert.Contains(joy, new[] { Animator.StringToHash("Joy1"), Animator.StringToHash("Joy2") });
            Run("wait 2");
            Assert.False(Shown("GUI/UIMobsInterface"));
            Assert.Equal(6 - need, Player.Current.Items.ItemCount(5));
            Assert.Equal(1, tourist.QuestsComplete);
            // 600 is 500 plus the level-2 reward of 100, so anything above it includes the
            // tourist's pay.
            Assert.True((int)Player.Current.Items.Coins.Count > 600);   // 500, the level-2 reward 100, the tourist's pay
            Engine.Quit();
        }
    }
}
