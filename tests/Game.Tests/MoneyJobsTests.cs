/*
 * Plays the money, progress, storage and settings jobs end to end, through Start.Program commands
 * and direct calls into Payment and the item store. Results are read from UI text, sprites and the
 * player model. Several tests quit and boot again to check what lasts between runs: the save
 * written on pause, the sound and music toggles, the chosen language. Text and Click fail early
 * when a path is hidden or a click finds no active object, so an assert never reads a closed
 * window's text. Gem costs and barn counts are worked from a start of 500 coins, 20 gems and the
 * barn's goods.
 */
using System.IO;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
    /// <summary>The jobs of progress, settings, storage and money, run from the start as a player runs them:
    /// clicks on UI paths, taps on the map and waits, checking what the screen shows.</summary>
    public class MoneyJobsTests {
        /// <summary>
        /// Asserts the object is active before reading, so text left on a closed window fails the
        /// test instead of matching.
        /// </summary>
        static string Text(string path) {
            var go = Engine.Find(path);
            Assert.True(go.activeInHierarchy, path + " is not shown");
            return go.GetComponent<Text>().text;
        }

        /// <summary>
        /// Captures the command's reply and fails when it reports no active object for the path.
        /// The reply is returned for callers that want it.
        /// </summary>
        static string Click(string path) {
            var output = new StringWriter();
            Start.Program.Run("click " + path, output);
            Assert.DoesNotContain("no active object", output.ToString());
            return output.ToString();
        }

        /// <summary>
        /// Waits only 5 seconds, against 20 in EventJobsTests, and checks no Loaded flag.
        /// </summary>
        static void Boot() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
        }

        /// <summary>The game sent to the background saves; a save whose entry is not JSON loads with the
        /// load-error dialog.</summary>
        [Fact]
        public void PauseSavesAndABrokenSaveShowsTheLoadError() {
            // Setup.Engine returns the folder that holds prefs.json. Before the pause no data_0
            // entry is saved; the pause command writes it.
            var prefs = Path.Combine(Setup.Engine(), "prefs.json");
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.False(File.Exists(prefs) && File.ReadAllText(prefs).Contains("data_0"));
            Start.Program.Run("pause", TextWriter.Null);
            Assert.Contains("data_0", File.ReadAllText(prefs));
            Start.Program.Run("resume", TextWriter.Null);

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            // Writes a save whose single entry is not JSON under the same data_0 key the pause
            // used. PlayerPrefs.Save then flushes it so the next boot reads it.
            new zipLoader().saveToPref("CityBuilderFile", new System.Collections.Generic.Dictionary<string, string> { { "it", "not json" } }, "data_0");
            PlayerPrefs.Save();
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.Equal("There was an error during loading. Do you wish to disable saving so your savegames won't get broken?",
                Text("GUI/UIDialog/Message"));
            Engine.Quit();
        }

        [Fact]
        public void ExperienceRaisesTheLevelPaysItsRewardAndAnnouncesNewBuildings() {
            Boot();
            var player = Player.Current;
            Assert.False(player.IsNewBuilding(2));
            // 25 experience passes the level-2 threshold with 5 carried over, shown as 5 of the 50
            // needed for the next level.
            player.Items.AddItem(ItemDatabase.instance.expId, 25, null, StatisticTag.QUEST);
            Engine.Wait(3);

            Assert.Equal(2, player.level);
            Assert.Equal(5, (int)player.Items.Experience.Count);
            Assert.Equal("2", Text("GUI/HUD/Experience/Level"));
            Assert.Equal("5/50", Text("GUI/HUD/Experience/Progress"));
            Assert.True(player.IsNewBuilding(2));
            Assert.Equal("Level 2!", Text("GUI/UIDialog/Title"));
            Assert.Equal("Your reward: 100 coins and 1 gems.", Text("GUI/UIDialog/Message"));

            // The dialog's first button pays the reward: 500 + 100 = 600 coins and 20 + 1 = 21
            // gems.
            Click("GUI/UIDialog/Buttons/Button 0");
            Assert.Equal(600, (int)player.Items.Coins.Count);
            Assert.Equal(21, (int)player.Items.Gems.Count);
            Assert.False(Engine.Find("GUI/UIDialog").activeSelf);
            Engine.Quit();
        }

        /// <summary>
        /// The sound button turns off effects only, leaving music on, and its sprite name shows the
        /// state. After Quit and Boot, with no new run, the music sprite still reads off and a
        /// sound click turns effects back on, so both choices persist.
        /// </summary>
        [Fact]
        public void SettingsWindowTogglesSoundAndMusicAndKeepsThem() {
            Boot();
            Click("GUI/SettingsButton");
            Assert.True(Engine.Find("GUI/UISettingsInterface").activeInHierarchy);
            Assert.Equal("Settings", Text("GUI/UISettingsInterface/Title"));
            Assert.False(Engine.Find("GUI/UISettingsInterface/InfoText").activeInHierarchy);   // the window hides the build info
            Assert.False(Engine.Find("GUI/UISettingsInterface/Languages/engButton").activeSelf);

            Click("GUI/UISettingsInterface/SoundButton");
            Assert.False(SoundManager.sfx);
            Assert.True(SoundManager.music);
            Assert.Equal("sound_off", Engine.Find("GUI/UISettingsInterface/SoundButton").GetComponent<Image>().sprite.name);
            Click("GUI/UISettingsInterface/MusicButton");
            Assert.False(SoundManager.music);
            Click("GUI/UISettingsInterface/CloseButton");
            Assert.False(Engine.Find("GUI/UISettingsInterface").activeSelf);

            Engine.Quit();
            Start.Program.Boot();
            Engine.Wait(5);
            Click("GUI/SettingsButton");
            Assert.Equal("music_off", Engine.Find("GUI/UISettingsInterface/MusicButton").GetComponent<Image>().sprite.name);
            Click("GUI/UISettingsInterface/SoundButton");
            Assert.True(SoundManager.sfx);
            Engine.Quit();
        }

        /// <summary>
        /// Switches the shared language to Russian. The finally restores English even when an
        /// assertion fails, so the closing check reads English again.
        /// </summary>
        [Fact]
        public void ALanguageToggleSwitchesTheShownTextsAndKeepsTheChoice() {
            Boot();
            Click("GUI/SettingsButton");
            var title = "GUI/UISettingsInterface/Title";
            Assert.Equal("Settings", Text(title));
            var storage = Player.Current.Items.Storages[0];
            Assert.Equal("Barn", storage.StorageName.Text);
            try {
                // The language toggles are hidden in this build; their handler is what a toggle runs.
                Engine.Find("GUI/UISettingsInterface/Languages/rusButton").GetComponent<Button>().onClick.Invoke();
                Assert.Equal("Настройки", Text(title));
                Assert.Equal("Амбар", storage.StorageName.Text);
                // A key missing from the table comes back unchanged as its own text.
                Assert.Equal("level_up_missing", Language.Get("level_up_missing"));
                Assert.True(Engine.Find("GUI/UISettingsInterface/Languages/rusButton/ActiveText").GetComponent<Text>().enabled);
                Assert.False(Engine.Find("GUI/UISettingsInterface/Languages/engButton/ActiveText").GetComponent<Text>().enabled);
                // The choice is stored in PlayerPrefs under "language" as RU, and the next run
                // below starts in Russian.
                Assert.Equal("RU", PlayerPrefs.GetString("language"));

                Click("GUI/UISettingsInterface/CloseButton");
                Click("GUI/SettingsButton");
                Assert.Equal("Настройки", Text(title));

                // The next start is in Russian: the quest notice, and the quest's objective in its window.
                Engine.Quit();
                Setup.NewRun(Setup.Assets);
                Start.Program.Boot();
                Engine.Wait(5);
                Assert.Equal("Крыша для первой семьи", Text("GUI/QuestNotice/Panel/Title"));
                Click("GUI/QuestNotice/Panel/AcceptButton");
                Click("GUI/Quests/List/Quest(Clone)");
                Engine.Wait(1);
                Assert.Equal("Построить: Дом", Text("GUI/QuestsInterface/Goals/Line(Clone)/Text"));
                Click("GUI/QuestsInterface/CloseButton");
                Click("GUI/SettingsButton");
            } finally {
                Language.SwitchLanguage(LanguageCode.EN);
            }
            Assert.Equal("Settings", Text(title));
            Engine.Quit();
        }

        /// <summary>The shown cells of a window's list: icon name and count.</summary>
        static System.Collections.Generic.List<string> Cells(string list) {
            // Skips cells that are not active themselves, since hidden rows stay in the list. Each
            // shown cell is read as its icon sprite name and count text.
            var cells = new System.Collections.Generic.List<string>();
            foreach (Transform cell in Engine.Find(list).transform)
                if (cell.gameObject.activeSelf)
                    cells.Add(cell.Find("Icon").GetComponent<Image>().sprite.name + " " + cell.Find("Count").GetComponent<Text>().text);
            return cells;
        }

        /// <summary>
        /// Moving the house into storage gives the buildings tab one entry. The goods tab counts 10
        /// + 10 + 6 = 26 of 60.
        /// </summary>
        [Fact]
        public void TappingTheBarnShowsItsGoodsAndTheBuildingsTabTheStoredBuildings() {
            Boot();
            var player = Player.Current;
            player.Entities.AddEntityInStorage(player.Entities.GetEntity("House"));
            Start.Program.Run("tap 6 12", TextWriter.Null);
            Engine.Wait(1);

            Assert.True(Engine.Find("GUI/UINewStorage").activeInHierarchy);
            Assert.Equal("Barn", Text("GUI/UINewStorage/Store/Name"));
            Assert.Equal("26/60", Text("GUI/UINewStorage/Progress/Count"));
            Assert.Equal(new[] { "wood 10", "stone 10", "wheat 6" }, Cells("GUI/UINewStorage/Items"));

            Click("GUI/UINewStorage/Tabs/Tab 1");
            Engine.Wait(1);
            Assert.Equal(new[] { "house 1" }, Cells("GUI/UINewStorage/Items"));
            Click("GUI/UINewStorage/Tabs/Tab 0");
            Engine.Wait(1);
            Assert.Equal(3, Cells("GUI/UINewStorage/Items").Count);

            Click("GUI/UINewStorage/CloseButton");
            Assert.False(Engine.Find("GUI/UINewStorage").activeSelf);
            Engine.Quit();
        }

        /// <summary>
        /// Taps the barn at 6, 12 and presses its extend button, which replaces the storage window
        /// with the upgrade window.
        /// </summary>
        static void OpenBarnUpgrade() {
            Start.Program.Run("tap 6 12", TextWriter.Null);
            Engine.Wait(1);
            Click("GUI/UINewStorage/ExtendButton");
            Engine.Wait(1);
            Assert.False(Engine.Find("GUI/UINewStorage").activeSelf);
            Assert.True(Engine.Find("GUI/UIExtendStorageInterface").activeInHierarchy);
        }

        /// <summary>
        /// The first upgrade takes 5 wood and 5 stone from 10 each and raises the size from 60 to
        /// 80. The barn then holds 26 - 10 = 16 of 80, and the storage window shows again.
        /// </summary>
        [Fact]
        public void TheBarnUpgradeShowsItsPriceTakesItAndEnlargesTheBarn() {
            Boot();
            var barn = Player.Current.Items.Storages[0];
            OpenBarnUpgrade();
            Assert.Equal("Barn", Text("GUI/UIExtendStorageInterface/Title"));
            Assert.Equal("Upgrade to hold 80 goods", Text("GUI/UIExtendStorageInterface/Text"));
            Assert.Equal(new[] { "wood 10/5", "stone 10/5" }, Cells("GUI/UIExtendStorageInterface/Items"));

            Click("GUI/UIExtendStorageInterface/ExtendButton");
            Engine.Wait(4);
            Assert.Equal(1, barn.StorageLevel);
            Assert.Equal(80, barn.Size);
            Assert.Equal(5, Player.Current.Items.ItemCount(3));
            Assert.False(Engine.Find("GUI/UIExtendStorageInterface").activeSelf);
            Assert.True(Engine.Find("GUI/UINewStorage").activeInHierarchy);
            Assert.Equal("16/80", Text("GUI/UINewStorage/Progress/Count"));
            Engine.Quit();
        }

        /// <summary>
        /// After the first upgrade, 5 wood and 5 stone remain against the second upgrade's 10 each.
        /// Buying the wood row's shortfall costs 1 gem (20 to 19) and hides that row's button. The
        /// extend button buys the stone shortfall for another gem (19 to 18) and spends both goods
        /// down to 0.
        /// </summary>
        [Fact]
        public void AShortfallIsBoughtWithGemsInTheUpgradeRowsAndWhenAPaymentLacksGoods() {
            Boot();
            var items = Player.Current.Items;
            var barn = items.Storages[0];
            OpenBarnUpgrade();
            Click("GUI/UIExtendStorageInterface/ExtendButton");
            Engine.Wait(4);
            Click("GUI/UINewStorage/ExtendButton");
            Assert.Equal(new[] { "wood 5/10", "stone 5/10" }, Cells("GUI/UIExtendStorageInterface/Items"));
            var row = "GUI/UIExtendStorageInterface/Items/Item(Clone)";
            Assert.Equal("1", Text(row + "/BuyButton/Price"));

            // One row's buy button buys that row's shortfall; the upgrade button buys the rest.
            Click(row + "/BuyButton");
            Assert.Equal(19, (int)items.Gems.Count);
            Assert.Equal(new[] { "wood 10/10", "stone 5/10" }, Cells("GUI/UIExtendStorageInterface/Items"));
            Assert.False(Engine.Find(row + "/BuyButton").activeSelf);
            Click("GUI/UIExtendStorageInterface/ExtendButton");
            Assert.Equal(2, barn.StorageLevel);
            Assert.Equal(18, (int)items.Gems.Count);
            Assert.Equal(0, items.ItemCount(3) + items.ItemCount(4));

            // A payment short of goods offers them for gems: closing declines, accepting buys and pays.
            var calls = new System.Collections.Generic.List<string>();
            // With no wood left, paying 3 wood is all shortfall, priced at 1 gem. Closing runs
            // only the decline callback and charges nothing. Accepting buys and pays (18 to 17),
            // runs the paid callback and closes the window.
            var wood = new Mimenia.SDK.Items.Item(3, 3);
            Payment.Pay(wood, StatisticTag.RECIPE, () => calls.Add("paid"), () => calls.Add("declined"));
            // One frame lets the need-resources window open before its cells are read.
            Engine.Frame();
            Assert.Equal(new[] { "wood 3" }, Cells("GUI/UINeedResourcesInterface/Items"));
            Assert.Equal("1", Text("GUI/UINeedResourcesInterface/OkButton/Price"));
            Click("GUI/UINeedResourcesInterface/CloseButton");
            Assert.Equal(new[] { "declined" }, calls);
            Assert.Equal(18, (int)items.Gems.Count);

            Payment.Pay(wood, StatisticTag.RECIPE, () => calls.Add("paid"), () => calls.Add("declined"));
            Click("GUI/UINeedResourcesInterface/OkButton");
            Assert.Equal(new[] { "declined", "paid" }, calls);
            Assert.Equal(17, (int)items.Gems.Count);
            Assert.Equal(0, items.ItemCount(3));
            Assert.False(Engine.Find("GUI/UINeedResourcesInterface").activeSelf);
            Engine.Quit();
        }

        /// <summary>
        /// Reads each shown bundle row as its count and its buy button's price text.
        /// </summary>
        static System.Collections.Generic.List<string> Bundles(string list) {
            var shown = new System.Collections.Generic.List<string>();
            foreach (Transform cell in Engine.Find(list).transform)
                if (cell.gameObject.activeSelf)
                    shown.Add(cell.Find("Count").GetComponent<Text>().text + " " + cell.Find("BuyButton/Price").GetComponent<Text>().text);
            return shown;
        }

        /// <summary>
        /// Without the test purchase flag, buying a coin bundle pays nothing: coins stay at 500,
        /// the bank stays open and Buyed returns an empty string.
        /// </summary>
        [Fact]
        public void TheBankListsTheBundlesAndAPurchaseAnswersUnpaid() {
            Boot();
            var items = Player.Current.Items;
            Click("GUI/BankButton");
            Engine.Wait(1);
            Assert.Equal("Gems", Text("GUI/UIBank/Title"));
            Assert.Equal(new[] { "130 $1.99", "275 $3.99", "600 $7.99", "1500 $17.99", "4000 $39.99" }, Bundles("GUI/UIBank/GemsItems"));
            Click("GUI/UIBank/CoinTabButton");
            Engine.Wait(1);
            Assert.Equal("Coins", Text("GUI/UIBank/Title"));
            Assert.False(Engine.Find("GUI/UIBank/GemsItems").activeSelf);
            Assert.Equal("1400 $1.99", Bundles("GUI/UIBank/CoinsItems")[0]);

            Click("GUI/UIBank/CoinsItems/Item(Clone)/BuyButton");
            Engine.Wait(1);
            Assert.Equal(500, (int)items.Coins.Count);
            Assert.True(Engine.Find("GUI/UIBank").activeSelf);
            Assert.Equal("", Mimenia.SDK.IAP.BankBundles.Buyed());
            Click("GUI/UIBank/CloseButton");
            Assert.False(Engine.Find("GUI/UIBank").activeSelf);

            // Short of gems for a shortfall: the gem bank opens.
            Payment.PurchaseShortage(new[] { new Mimenia.SDK.Items.Item(3, 500) }, StatisticTag.RECIPE, () => { });
            Engine.Wait(1);
            Assert.True(Engine.Find("GUI/UIBank").activeSelf);
            Assert.Equal("Gems", Text("GUI/UIBank/Title"));
            Assert.Equal(20, (int)items.Gems.Count);
            // Loaded again into the same rows, the 600-gem bundle still carries its one badge.
            var badge = Start.Program.Find("GUI/UIBank/GemsItems/Item(Clone)#2/Badge").transform;
            Assert.Equal(1, badge.childCount);
            Assert.Equal("Hot", badge.GetChild(0).Find("Text").GetComponent<Text>().text);
            Engine.Quit();
        }

        [Fact]
        public void APaidPurchaseCreditsTheBundleBoughtClosesTheBankAndIsRecorded() {
            Boot();
            Click("GUI/BankButton");
            Engine.Wait(1);
            // The static flag makes the channel client answer purchases as paid. The finally
            // resets it so other tests keep the unpaid answer.
            GarleTraSDK.Channel.ChannelClient.TestPurchasesPaid = true;
            try {
                Click("GUI/UIBank/GemsItems/Item(Clone)/BuyButton");
                Engine.Wait(1);
            } finally {
                GarleTraSDK.Channel.ChannelClient.TestPurchasesPaid = false;
            }
            // The first gem bundle adds 130 to the starting 20, giving 150.
            Assert.Equal(150, (int)Player.Current.Items.Gems.Count);
            Assert.Equal("150", Text("GUI/HUD/Gems/Count"));
            Assert.False(Engine.Find("GUI/UIBank").activeSelf);
            Assert.Equal(2, Mimenia.SDK.IAP.BankBundles.BuySum);
            Engine.Quit();
        }

        /// <summary>
        /// 20 experience reaches level 2, which shows the offer. The sale reads 63% because $2.99
        /// is about 37% of $7.99. Buying without the paid flag adds nothing, so the 21 gems are the
        /// start's 20 plus the level reward's 1.
        /// </summary>
        [Fact]
        public void ASpecialOfferOpensAtLevelTwoShowsItsDiscountAndEndsAfterItsHour() {
            Boot();
            Assert.False(Engine.Find("GUI/OfferButton").activeSelf);
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, 20, null, StatisticTag.QUEST);
            Engine.Wait(1);
            Assert.True(Engine.Find("GUI/OfferButton").activeInHierarchy);
            Assert.Contains(":", Text("GUI/OfferButton/Time"));
            Click("GUI/UIDialog/Buttons/Button 0");

            Click("GUI/OfferButton");
            var window = "GUI/UISuperOfferInterface";
            Assert.True(Engine.Find(window).activeInHierarchy);
            Assert.Equal("600", Text(window + "/Amount"));
            Assert.Equal("$7.99", Text(window + "/OldPrice"));
            Assert.Equal("$2.99", Text(window + "/BuyButton/Price"));
            Assert.StartsWith("63%", Text(window + "/Sale"));
            Assert.True(Engine.Find(window + "/Gems").activeSelf);
            Assert.False(Engine.Find(window + "/Coins").activeSelf);
            Engine.Wait(1);
            Assert.StartsWith("Ends in ", Text(window + "/Time"));

            Click(window + "/BuyButton");
            Engine.Wait(1);
            Assert.False(Engine.Find(window).activeSelf);
            Assert.Equal(20 + 1, (int)Player.Current.Items.Gems.Count);
            Assert.True(Engine.Find("GUI/OfferButton").activeSelf);

            // At its end the offer goes and its cooldown (shortened here) runs; then the next one opens.
            foreach (var offer in Engine.Find("Store").GetComponent<Mimenia.SDK.IAP.SpecialOffers>().offers)
                offer.Cooldown = 60;
            Engine.Wait(3600);
            Assert.False(Engine.Find("GUI/OfferButton").activeSelf);
            Engine.Wait(30);
            Assert.False(Engine.Find("GUI/OfferButton").activeSelf);
            Engine.Wait(35);
            Assert.True(Engine.Find("GUI/OfferButton").activeSelf);
            Engine.Quit();
        }

        [Fact]
        public void AConstructionsTimerShowsTheTimeLeftAndItsPriceAndGemsFinishItOrOpenTheBank() {
            Boot();
            var player = Player.Current;
            var house = (EntityData)EntityDatabase.instance[1];
            // Gives the house's first shop pack a 600-second build. Ten seconds later 590 remain,
            // shown as 09:50, and two more seconds give 09:48. The speed-up costs 2 gems.
            house.shopPacks[0].time = 600;
            EntityBuilder.CreateStatic(house, new Vector3(13, 0, 13), false);
            Engine.Wait(10);
            Start.Program.Run("tap 13 13", TextWriter.Null);
            var window = "GUI/UIProgressInterface";
            Assert.True(Engine.Find(window).activeInHierarchy);
            Assert.Equal("House", Text(window + "/Title"));
            Assert.Equal("09:50", Text(window + "/Time"));
            Assert.Equal("2", Text(window + "/SpeedUpButton/priceCount"));
            Engine.Wait(2);
            Assert.Equal("09:48", Text(window + "/Time"));

            // Short of gems: the bank opens and the timer runs on.
            player.Items.RemoveItem(ItemDatabase.instance.bankCurrencyId, 19, null, StatisticTag.RECIPE_SPEEDUP);
            Click(window + "/SpeedUpButton");
            Assert.True(Engine.Find("GUI/UIBank").activeSelf);
            Assert.Equal(1, (int)player.Items.Gems.Count);
            Click("GUI/UIBank/CloseButton");

            // Brings the gems back to 20. The speed-up costs 2, leaving 18, and closes the window.
            player.Items.AddItem(ItemDatabase.instance.bankCurrencyId, 19, null, StatisticTag.BUY);
            Start.Program.Run("tap 13 13", TextWriter.Null);
            Click(window + "/SpeedUpButton");
            Assert.Equal(18, (int)player.Items.Gems.Count);
            Assert.False(Engine.Find(window).activeSelf);
            Start.Program.Run("tap 13 13", TextWriter.Null);
            Engine.Wait(1);
            // The finished house and the one already on the map make two entities with the house's
            // data.
            Assert.Equal(2, player.Entities.GetEntities(e => e.EntityData == house).Count);
            Engine.Quit();
        }
    }
}
