using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
    /// <summary>The production jobs run from the start as a player runs them: taps on buildings, recipes
    /// dragged out of the windows, waits, and the items and texts that result. The new game's map holds a
    /// house (6,6), a field (11,6), a mill (2.5,11.5; 3x3: wheat x2 into flour in 20 s, 2 queue slots, a third
    /// for 10 gems), a cherry tree (13.5,12.5: 2 cherries every 30 s, two crops, cleared for a wood) and a pen (6.5,1.5)
    /// with two cows (a wheat into a milk in 30 s), a berry bush clicker (15.5,15.5) and a workshop crafter (15.5,11.5:
    /// 2 wood into an axe in 20 s); the scene's ToolsDropper drops a wood from the mill, and 5 coins from the bush and
    /// from the coin clickers of the clicker area (15-16, 8-10).</summary>
    public class ProductionJobsTests {
        const int Wood = 3, Wheat = 5, Bread = 6, Milk = 7, Flour = 300, Cherry = 301, Axe = 400;

        static void Run(params string[] lines) {
            foreach (var line in lines)
                Start.Program.Run(line, TextWriter.Null);
        }

        static int Count(int id) => Player.Current.Items.ItemCount(id);

        static string Text(string path) {
            var go = Start.Program.Find(path);
            return go != null && go.activeInHierarchy && go.GetComponent<Text>().enabled ? go.GetComponent<Text>().text : null;
        }

        static void NewGame(int seed = 0) {
            Setup.Engine();
            if (seed != 0)
                UnityEngine.Random.InitState(seed);
            Start.Program.Boot();
            Engine.Wait(30);
        }

        [Fact]
        public void FactoryProducesQueuesBuysASlotAndCollects() {
            NewGame();
            Run("tap 2.5 11.5", "frames 5");
            Assert.Equal("Mill", Text("GUI/UIFactory/TaskPanel/Title"));
            Assert.Equal("10", Text("GUI/UIFactory/TaskPanel/Slots/Slot3/Buy/Price"));

            // Two recipes dragged out: both start (one runs, one waits), each takes 2 wheat.
            Run("drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5", "drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5");
            Assert.Equal(6 - 4, Count(Wheat));
            var mill = (EntityBusiness)Player.Current.Entities.GetEntities(EntityCategory.Factory)[0];
            Assert.Equal(2, mill.jobs.GetJobs().Count);
            Assert.False(mill.IsIdle());

            // The workshop's window takes the mill's place. While the mill ends its first job and starts the next
            // behind its closed window, the workshop's timer goes on counting every second to its end.
            Run("tap 15.5 11.5", "frames 5", "drag GUI/UIFeedAnimalInterface/Recipes/Item 1 15.5 11.5");
            Assert.False(Engine.Find("GUI/UIFactory").activeInHierarchy);
            var seconds = new List<int>();
            for (string time; (time = Text("GUI/UIFeedAnimalInterface/Timer/Time")) != null; Engine.Frame())
                if (seconds.Count == 0 || seconds[^1] != int.Parse(time.Substring(3)))
                    seconds.Add(int.Parse(time.Substring(3)));
            Assert.Equal(Enumerable.Range(1, seconds[0]).Reverse(), seconds);

            // The first flour waits in the mill until a tap collects it, with a wood besides (the scene's
            // ToolsDropper, 100% for the mill).
            Assert.Single(mill.GetDrop());
            Run("tap 2.5 11.5", "frames 30");
            Assert.Equal(1, Count(Flour));
            Assert.Equal(10 - 2 + 1, Count(Wood));

            // With a recipe waiting again, a third slot for 10 gems makes the mill take one more job.
            Run("tap 2.5 11.5", "frames 5", "drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5");
            Assert.False(mill.IsIdle());
            Run("click GUI/UIFactory/TaskPanel/Slots/Slot3/Buy");
            Assert.Equal(10, Count(Player.Current.Items.Gems.id));
            Assert.Equal(3, mill.jobs.GetQueueSlots());
            Assert.True(mill.IsIdle());

            Run("wait 41", "tap 2.5 11.5", "frames 30");
            Assert.Equal(3, Count(Flour));
            Assert.False(mill.IsReady());
            Engine.Quit();
        }

        [Fact]
        public void FactoryQueueReadFromTheSaveTakesANewJobBehindItsLast() {
            NewGame();
            // Two flours queued (ready at 20 s and 40 s), then the game starts again.
            Run("tap 2.5 11.5", "frames 5", "drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5", "drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5");
            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            // The first flour taken, a new one waits behind the second: at about 42 s a tap takes only the second.
            Run("wait 15", "tap 2.5 11.5", "frames 30", "tap 2.5 11.5", "frames 5", "drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5");
            Assert.Equal(1, Count(Flour));
            Run("wait 20", "tap 2.5 11.5", "frames 30");
            Assert.Equal(2, Count(Flour));
            Run("wait 20", "tap 2.5 11.5", "frames 30");
            Assert.Equal(3, Count(Flour));
            Engine.Quit();
        }

        [Fact]
        public void BakeryIsBoughtAtLevelTwoForItsPriceAndBakesFromItsWindow() {
            NewGame();
            Player.Current.Items.AddItem(2, 20, null, Mimenia.SDK.Plugins.StatisticTag.QUEST);
            Run("wait 3", "click GUI/UIDialog/Buttons/Button 0", "click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 1");
            const string item = "GUI/ShopWindow/Scroll/Content/Item(Clone)/Dragger/";
            Assert.Equal("Bakery", Text(item + "Name"));
            Assert.Equal("300", Text(item + "Price/Text"));
            Run("drag GUI/ShopWindow/Scroll/Content/Item(Clone) 17.5 11.2");
            Assert.Equal("300", Text("GUI/UIConfirmBuyEntity/PricePanel/Text"));
            Run("click GUI/UIConfirmBuyEntity/Ok");
            Assert.Equal(600 - 300, Count(0));

            // Built in 30 s: a tap opens the site and pays the bakery's 10 experience.
            var spot = Player.Current.Entities.GetEntity<EntityBuilder>().ViewObject.transform.position;
            var at = " " + spot.x + " " + spot.z;
            Run("wait 31", "tap" + at, "wait 3");
            Assert.Equal("10/50", Text("GUI/HUD/Experience/Progress"));
            Run("tap" + at, "frames 5");
            Assert.Equal("Bakery", Text("GUI/UIFactory/TaskPanel/Title"));
            Run("drag GUI/UIFactory/Recipes/Recipe 1" + at, "drag 9 11 9 10", "wait 31", "tap" + at, "frames 30");
            Assert.Equal(6 - 2, Count(Wheat));
            Assert.Equal(1, Count(Bread));
            Engine.Quit();
        }

        [Fact]
        public void FactoryWithoutTheIngredientsStartsNoJob() {
            NewGame();
            Run("tap 2.5 11.5", "frames 5");
            var mill = (EntityBusiness)Player.Current.Entities.GetEntities(EntityCategory.Factory)[0];
            Player.Current.Items.RemoveItem(Wheat, Count(Wheat), null, Mimenia.SDK.Plugins.StatisticTag.RECIPE);
            // The wheat is asked for (paid in gems only if the player agrees), so no job starts now.
            Run("drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5");
            Assert.False(mill.jobs.GotJob());
            Assert.Equal(0, Count(Wheat));
            Assert.Equal(20, Count(Player.Current.Items.Gems.id));
            Engine.Quit();
        }

        [Fact]
        public void FieldIsSownGrowsAndIsHarvestedWithTheBasket() {
            NewGame();
            var field = (EntityFarm)Player.Current.Entities.GetEntities(EntityCategory.Farm)[0];
            var crop = Engine.Find("Group/Player/Entities/Field/Crop").GetComponent<Animator>();
            Run("tap 11 6", "frames 5");
            Assert.Equal("6", Text("GUI/UIFarm/Recipes/Recipe 1/Count"));
            // The wheat dragged onto the field: one seed sown, the window goes.
            Run("drag GUI/UIFarm/Recipes/Recipe 1 11 6");
            Assert.Equal(5, Count(Wheat));
            Assert.True(field.IsWorking());
            Assert.False(Engine.Find("GUI/UIFarm").activeInHierarchy);

            // A tap while it grows shows the timer; the crop's frames follow the growth.
            Run("wait 30", "tap 11 6", "frames 5");
            Assert.Equal("Wheat", Text("GUI/UIProgressInterface/Title"));
            Assert.Equal("00:30", Text("GUI/UIProgressInterface/Time"));
            Assert.True(crop.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("grow_2"));

            // Ripe after 60 s: the window offers the basket, and the basket dragged over the field harvests 2.
            Run("wait 31");
            Assert.True(crop.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("ready"));
            Run("tap 11 6", "frames 5", "drag GUI/UIFarm/Recipes/Recipe 0 11 6", "frames 30");
            Assert.Equal(5 + 2, Count(Wheat));
            Assert.True(field.IsIdle());
            Engine.Quit();
        }

        [Fact]
        public void HouseEarnsCoinsEveryMinuteCollectedWithATap() {
            NewGame();
            var house = (EntityHouse)Player.Current.Entities.GetEntities(EntityCategory.House)[0];
            Assert.True(house.IsWorking());
            // Half a minute after the start a tap shows the time left.
            Run("tap 6 6", "frames 5");
            Assert.Equal("House", Text("GUI/UIProgressInterface/Title"));
            Assert.Equal(500, Count(0));

            // Ready: a tap takes the 20 coins and the house starts the next minute.
            Run("wait 35", "tap 6 6", "frames 30");
            Assert.Equal(520, Count(0));
            Assert.Equal("520", Text("GUI/HUD/Coins/Count"));
            Assert.True(house.IsWorking());
            Assert.False(house.IsReady());
            Engine.Quit();
        }

        [Fact]
        public void WorkshopCraftsAnAxeFromItsWindowAndATapCollectsIt() {
            NewGame();
            Run("tap 15.5 11.5", "frames 5");
            Assert.Equal("Workshop", Text("GUI/UIFeedAnimalInterface/Name"));
            Assert.Equal("0", Text("GUI/UIFeedAnimalInterface/Recipes/Item 1/Badge/Count"));
            // The axe dragged onto the workshop takes its 2 wood; the window shows the time left.
            Run("drag GUI/UIFeedAnimalInterface/Recipes/Item 1 15.5 11.5", "frames 5");
            Assert.Equal(10 - 2, Count(Wood));
            Assert.Equal("00:20", Text("GUI/UIFeedAnimalInterface/Timer/Time"));
            // Done in 20 s: a tap collects the axe.
            Run("wait 21", "tap 15.5 11.5", "frames 10");
            Assert.Equal(1, Count(Axe));
            Assert.False(Engine.Find("GUI/UIFeedAnimalInterface").activeInHierarchy);
            Engine.Quit();
        }

        [Fact]
        public void GoatIsBoughtFedAndMilkedWhileTheMillsCollectLeavesItBe() {
            NewGame();
            Run("tap 2.5 11.5", "frames 5", "drag GUI/UIFactory/Recipes/Recipe 1 2.5 11.5");
            // The goat (a moving producer) is bought in the shop's farm tab and waits, hungry, in its meadow.
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 2");
            Assert.Equal("Goat", Text("GUI/ShopWindow/Scroll/Content/Item(Clone)#1/Dragger/Name"));
            Run("drag GUI/ShopWindow/Scroll/Content/Item(Clone)#1 17.5 11.2", "click GUI/UIConfirmBuyEntity/Ok", "wait 1");
            Assert.Equal(500 - 100, Count(0));
            // A tap offers the wheat; dragged onto the goat, it feeds it. The first milk comes in 3 s and a tap takes it.
            var goat = Engine.Find("Group/Player/Entities/Goat").transform;
            Run("tap Group/Player/Entities/Goat", "frames 5",
                "drag GUI/UIProduceInterface/Recipes/Recipe 0 " + goat.position.x + " " + goat.position.z);
            Assert.Equal(6 - 2 - 1, Count(Wheat));
            Run("wait 4", "tap Group/Player/Entities/Goat", "frames 10");
            Assert.Equal(1, Count(Milk));
            // Fed, it walks about and gives a milk every 20 s. The mill's flour collected meanwhile leaves the ready
            // goat as it is, a wide target: a tap beside it takes the milk.
            Run("wait 25", "tap 2.5 11.5", "frames 30");
            Assert.Equal(1, Count(Flour));
            Run("tap " + (goat.position.x + 0.75f) + " " + (goat.position.z - 0.75f), "frames 10");
            Assert.Equal(2, Count(Milk));
            Engine.Quit();
        }

        [Fact]
        public void CherryTreeGivesFruitTwiceThenDiesAndIsClearedForAWood() {
            NewGame();
            var tree = (EntityPlant)Player.Current.Entities.GetEntities(EntityCategory.Plant)[0];
            // Ripe after 30 s: each tap picks one cherry; the last one starts the second (and last) crop.
            Run("wait 5", "tap 13.5 12.5");
            Assert.Equal(1, Count(Cherry));
            Run("tap 13.5 12.5");
            Assert.Equal(2, Count(Cherry));
            Assert.False(tree.IsDead);
            Run("wait 31", "tap 13.5 12.5", "tap 13.5 12.5", "frames 5");
            Assert.Equal(4, Count(Cherry));
            Assert.True(tree.IsDead);

            // A tap on the dead tree offers the wood it takes to clear it; dragged onto the tree, it goes.
            Run("tap 13.5 12.5", "frames 5");
            Assert.Equal("10", Text("GUI/UIPlantsInterface/Recipes/Recipe 0/Count"));
            Run("drag GUI/UIPlantsInterface/Recipes/Recipe 0 13.5 12.5", "frames 30");
            Assert.Equal(9, Count(Wood));
            Assert.Empty(Player.Current.Entities.GetEntities(EntityCategory.Plant));
            Assert.Null(Engine.Find("Group/Player/Entities/CherryTree"));
            Engine.Quit();
        }

        [Fact]
        public void CowsInThePenAreFedWheatAndGiveMilkToTheBasket() {
            // Cows rest on random spots, and a fed cow jumps to a random point of the pen and walks about: the seed
            // keeps it from standing in the way of the hungry one when the swipe reaches it.
            NewGame(7);
            var pen = (EntityYard)Player.Current.Entities.GetEntities(EntityCategory.Yard)[0];
            Assert.Equal(2, pen.Units.Count);
            // The pen's resting spots (side by side as the camera sees them; a fed cow walks about behind them).
            const string spots = " 5.3 2.7 6.1 1.9 6.9 1.1 7.7 0.3";
            Run("tap 7.8 2.8", "frames 5");
            Assert.Equal("Cow", Text("GUI/UIFeedAnimalInterface/Name"));
            Assert.Equal("6", Text("GUI/UIFeedAnimalInterface/Recipes/Item 1/Badge/Count"));
            // The wheat swiped over the pen's resting spots feeds both cows, a wheat each.
            Run("drag GUI/UIFeedAnimalInterface/Recipes/Item 1" + spots, "frames 5");
            Assert.Equal(4, Count(Wheat));
            Assert.All(pen.Units, cow => Assert.True(cow.GetData<ComponentJobQueueData>().GotJob()));

            // After 30 s the basket swiped over them takes a milk from each.
            Run("wait 31", "tap 7.8 2.8", "frames 5");
            Assert.All(pen.Units, cow => Assert.True(cow.GetData<ComponentJobQueueData>().GotDrop()));
            Run("drag GUI/UIFeedAnimalInterface/Recipes/Item 0" + spots, "frames 5");
            Assert.Equal(2, Count(Milk));
            Assert.All(pen.Units, cow => Assert.False(cow.GetData<ComponentJobQueueData>().GotDrop()));
            Engine.Quit();
        }

        [Fact]
        public void BushClickerGivesCoinsAndExperienceOnceAMinute() {
            NewGame();
            // A tap on the active bush: its group's drop (5 coins) and the clicker experience (1).
            Run("tap 15.5 15.5", "frames 10");
            Assert.Equal(505, Count(0));
            Assert.Equal("1/20", Text("GUI/HUD/Experience/Progress"));
            // Tapped again at once, it gives nothing; after its minute it is back.
            Run("tap 15.5 15.5", "frames 10");
            Assert.Equal(505, Count(0));
            Run("wait 61", "tap 15.5 15.5", "frames 10");
            Assert.Equal(510, Count(0));
            Assert.Equal("2/20", Text("GUI/HUD/Experience/Progress"));
            Engine.Quit();
        }

        [Fact]
        public void ClickerAppearsInItsAreaOfTheOpenZoneAndPaysOnATap() {
            NewGame();
            var area = Engine.Find("ClickerManager/Area").transform;
            int count = area.childCount;
            var clicker = area.GetChild(0);
            Assert.True(clicker.gameObject.activeInHierarchy);
            Assert.InRange(clicker.position.x, 15f, 16f);
            Assert.InRange(clicker.position.z, 8f, 10f);
            // A tap: the coins' drop (5) and the clicker experience (1); the clicker goes.
            Run("tap ClickerManager/Area/" + clicker.name, "frames 10");
            Assert.Equal(505, Count(0));
            Assert.Equal("1/20", Text("GUI/HUD/Experience/Progress"));
            Assert.False(clicker.gameObject.activeInHierarchy);
            Assert.Equal(count - 1, area.childCount);
            // Another one comes within half a minute.
            Run("wait 30");
            Assert.Equal(count, area.childCount);
            Engine.Quit();
        }
    }
}
