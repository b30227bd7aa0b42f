using System.IO;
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
    /// with two cows (a wheat into a milk in 30 s), and a berry bush clicker (15.5,15.5); the scene's ToolsDropper drops a
    /// wood from the mill, and 5 coins from the bush.</summary>
    public class ProductionJobsTests {
        const int Wood = 3, Wheat = 5, Milk = 7, Flour = 300, Cherry = 301;

        static void Run(params string[] lines) {
            foreach (var line in lines)
                Start.Program.Run(line, TextWriter.Null);
        }

        static int Count(int id) => Player.Current.Items.ItemCount(id);

        static string Text(string path) {
            var go = Engine.Find(path);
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

            // A third slot for 10 gems makes the mill take one more job.
            Run("click GUI/UIFactory/TaskPanel/Slots/Slot3/Buy");
            Assert.Equal(10, Count(Player.Current.Items.Gems.id));
            Assert.Equal(3, mill.jobs.GetQueueSlots());
            Assert.True(mill.IsIdle());

            // Both jobs done in 40 s: the flour waits in the mill until a tap collects it.
            Run("wait 41");
            Assert.Equal(0, Count(Flour));
            Assert.Equal(2, mill.GetDrop().Length);
            Run("tap 2.5 11.5", "frames 30");
            Assert.Equal(2, Count(Flour));
            // Collecting from the mill drops a wood besides (the scene's ToolsDropper, 100% for the mill).
            Assert.Equal(10 + 1, Count(Wood));
            Assert.False(mill.IsReady());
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
            Assert.Contains(Text("GUI/UIProgressInterface/Time"), new[] { "00:29", "00:30" });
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
    }
}
