using System;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    /// <summary>The clearing and activity jobs run from the start as a player runs them: taps on the map, clicks and
    /// drags of the windows' items, waits.</summary>
    public class ActivityJobsTests {
        static string Run(params string[] lines) {
            var output = new StringWriter();
            foreach (var line in lines)
                Start.Program.Run(line, output);
            return output.ToString();
        }

        static bool Shown(string path) {
            var go = Start.Program.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static EntityGarbage GarbageAt(float x) =>
            Player.Current.Entities.GetEntities(e => e is EntityGarbage && System.Math.Abs(e.ViewObjectPosition.x - x) < 0.01f)
                .OfType<EntityGarbage>().FirstOrDefault();

        /// <summary>With two axes, a tap on a bush opens the garbage window; the axe dragged onto the bush takes one axe and
        /// one life and closes the window; the last life removes the bush. A half-cleared bush keeps its lives over a
        /// save and load.</summary>
        [Fact]
        public void GarbageIsClearedWithToolsDraggedOntoIt() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            const int axe = 400;
            Player.Current.Items.AddItem(axe, 2, null, Mimenia.SDK.Plugins.StatisticTag.SYSTEM);
            Assert.Equal(2, GarbageAt(1.5f).Lives);
            Run("tap 1.5 15.5");
            Assert.True(Shown("GUI/UIGarbageInterface"));
            Assert.Equal("2", Engine.Find("GUI/UIGarbageInterface/Items/Item 0/Count").GetComponent<UnityEngine.UI.Text>().text);
            Run("drag GUI/UIGarbageInterface/Items/Item 0 1.5 15.5", "wait 1");
            Assert.Equal(1, GarbageAt(1.5f).Lives);
            Assert.Equal(1, Player.Current.Items.ItemCount(axe));
            Assert.False(Shown("GUI/UIGarbageInterface"));

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.Equal(1, GarbageAt(1.5f).Lives);
            Assert.Equal(2, GarbageAt(3.5f).Lives);

            Run("tap 1.5 15.5", "drag GUI/UIGarbageInterface/Items/Item 0 1.5 15.5", "wait 1");
            Assert.Null(GarbageAt(1.5f));
            Assert.Equal(0, Player.Current.Items.ItemCount(axe));
            Engine.Quit();
        }

        /// <summary>A tap on the rocks opens the clearing window; the pick swiped over the pieces clears them,
        /// gives the rocks' items (axes and picks) and removes them for good (also after a load); a swipe that misses leaves them.</summary>
        [Fact]
        public void ObstaclesAreClearedBySwiping() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            var items = Player.Current.Items;
            Run("tap 7.5 15.5");
            Assert.True(Shown("GUI/UIClearableObject"));

            Run("drag GUI/UIClearableObject/Items/Item 0 4 9", "wait 1");
            Assert.True(Shown("GUI/UIClearableObject/Items/Item 0"));
            Assert.NotNull(Player.Current.Entities.GetEntities(e => e is EntityClearable).FirstOrDefault());
            Assert.Equal(0, items.ItemCount(400));

            Run("drag GUI/UIClearableObject/Items/Item 0 6.5 15.5 7.5 15.5 8.5 15.5", "wait 1");
            Assert.Null(Player.Current.Entities.GetEntities(e => e is EntityClearable).FirstOrDefault());
            Assert.Equal(2, items.ItemCount(400));
            Assert.Equal(3, items.ItemCount(401));
            Assert.False(Shown("GUI/UIClearableObject"));
            Engine.Wait(4);
            Assert.Null(Engine.Find("Group/Player/Entities/Rocks"));

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.Null(Player.Current.Entities.GetEntities(e => e is EntityClearable).FirstOrDefault());
            Engine.Quit();
        }

        static EntityMine Mine() => Player.Current.Entities.GetEntities(e => e is EntityMine).OfType<EntityMine>().First();

        /// <summary>The mine is repaired first (its window takes the wood, the job runs, a tap claims it); then
        /// a tap opens the mine, the pick dragged onto a visible block breaks it and frees its ore, a click on the
        /// ore gathers gold and experience. The dug mine, its ore and the repair stay over a save and load.</summary>
        [Fact]
        public void MineIsDugWithToolsAndItsOreGathered() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            var items = Player.Current.Items;
            items.AddItem(401, 3, null, Mimenia.SDK.Plugins.StatisticTag.SYSTEM);
            Run("tap 14 8");
            Assert.True(Shown("GUI/UIRepairBoatInterface"));
            Run("click GUI/UIRepairBoatInterface/Upgrade", "wait 12", "tap 14 8");
            Assert.Equal(5, items.ItemCount(3));
            Assert.True(Mine().IsRepaired);
            Assert.False(Shown("GUI/UIMine"));

            Run("tap 14 8");
            Assert.True(Shown("GUI/UIMine"));
            Assert.Equal("4", Engine.Find("GUI/UIMine/Depth").GetComponent<UnityEngine.UI.Text>().text);
            Run("drag GUI/UIMine/Tools/Tool(Clone) GUI/UIMine/Scroller/Layout/Tile(Clone)#2", "wait 2");
            Assert.Equal(2, items.ItemCount(401));
            Assert.True(Mine().Get(2, 0).Transparent);
            Assert.Single(Mine().Ores);
            Assert.NotNull(Engine.Find("GUI/UIMine/Scroller/Ores/MineOre(Clone)"));

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.True(Mine().IsRepaired);
            Assert.True(Mine().Get(2, 0).Transparent);
            Assert.Single(Mine().Ores);

            items = Player.Current.Items;
            var exp = items.ItemCount(2);
            Run("tap 14 8", "click GUI/UIMine/Scroller/Layout/Tile(Clone)#2", "wait 2");
            Assert.Equal(1, items.ItemCount(402));
            Assert.Equal(exp + 2, items.ItemCount(2));
            Assert.Empty(Mine().Ores);
            Engine.Quit();
        }

        /// <summary>A tap on the board opens the orders; Send hands over the asked wheat, the Grifon flies off
        /// with it and a new order takes the slot; while it is away Send is refused; back, a tap takes the rewards.
        /// Delete puts the order on a cooldown (the timer shows) after which a new one comes.</summary>
        [Fact]
        public void OrderBoardTradesAndRejectsOrders() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            var items = Player.Current.Items;
            var board = Player.Current.Entities.GetEntities(e => e is EntityBoard).OfType<EntityBoard>().First();
            Assert.Equal(2, board.Tasks.Length);
            var order = board.Tasks[0];
            var wheat = items.ItemCount(5);
            var coins = (int)items.Coins.Count;
            Run("tap 1 7", "wait 1");
            Assert.True(Shown("GUI/UIOrdersInterface/Detail"));
            Assert.Equal($"{wheat}/{order.tasks[0].itemCount}",
                Engine.Find("GUI/UIOrdersInterface/Detail/Needs/Item(Clone)/Count").GetComponent<UnityEngine.UI.Text>().text);
            Run("click GUI/UIOrdersInterface/Detail/Send", "wait 1");
            Assert.Equal(wheat - order.tasks[0].itemCount, items.ItemCount(5));
            Assert.Equal(coins, (int)items.Coins.Count);
            Assert.DoesNotContain(order, board.Tasks);
            Assert.DoesNotContain(null, board.Tasks);
            Assert.False(Shown("GUI/UIOrdersInterface"));
            Assert.False(board.Vehicle.available);

            wheat = items.ItemCount(5);
            Run("tap 1 7", "wait 1", "click GUI/UIOrdersInterface/Detail/Send");
            Assert.Equal("The delivery is on its way.", Engine.Find("GUI/SoaringText/Label").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal(wheat, items.ItemCount(5));
            Run("click GUI/UIOrdersInterface/Close", "wait 10", "tap 1 7", "wait 5");
            Assert.True(board.Vehicle.available);
            Assert.True((int)items.Coins.Count > coins);
            Assert.False(Shown("GUI/UIOrdersInterface"));

            order = board.Tasks[0];
            Run("tap 1 7", "wait 1", "click GUI/UIOrdersInterface/Detail/Delete", "wait 1");
            Assert.True(order.time > 0);
            Assert.True(Shown("GUI/UIOrdersInterface/Timer"));
            Assert.False(Shown("GUI/UIOrdersInterface/Detail"));
            Engine.Wait(board.RejectTime + 2);
            Assert.DoesNotContain(order, board.Tasks);
            Assert.All(board.Tasks, t => Assert.True(t.time <= 0));
            Engine.Quit();
        }

        static EntityPort Port() => Player.Current.Entities.GetEntities(e => e is EntityPort).OfType<EntityPort>().First();

        /// <summary>The port is repaired (stone, a job, a tap); the ship then comes in with its first load of
        /// three done requests shown on the desk's boxes; a tap takes their rewards, and new requests come. A tap on
        /// a box loads its goods from the barn; with all three loaded the ship sails, a tap on the port shows the time
        /// it needs, and once it is back a tap takes the rewards. The new requests stay over a save and load.</summary>
        [Fact]
        public void PortShipDeliversAndTakesNewRequests() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            var items = Player.Current.Items;
            Run("tap 14 4", "click GUI/UIRepairShip/OkButton", "wait 12", "tap 14 4", "wait 3");
            Assert.Equal(5, items.ItemCount(4));
            Assert.True(Port().IsRepaired);
            Assert.True(Port().Ship.available);
            Assert.Equal(3, Port().Requests.Length);
            Assert.True(Port().IsAllCompleted());
            Assert.True(Shown("Group/Player/Entities/Port/Box2/Done"));

            var coins = (int)items.Coins.Count;
            Run("tap 14 4", "wait 3");
            Assert.True((int)items.Coins.Count > coins);
            Assert.Equal(3, Port().Requests.Length);
            Assert.False(Port().HaveCompleteQuests());
            Assert.False(Shown("Group/Player/Entities/Port/Box0/Done"));

            foreach (var r in Port().Requests)
                items.AddItem(r.Item.id, (int)r.Item.Count, null, Mimenia.SDK.Plugins.StatisticTag.SYSTEM);
            Run("tap Group/Player/Entities/Port/Box0", "tap Group/Player/Entities/Port/Box1");
            Assert.True(Shown("Group/Player/Entities/Port/Box1/Done"));
            Assert.True(Port().Ship.available);
            Run("tap Group/Player/Entities/Port/Box2", "wait 3", "tap 14 4");
            Assert.False(Port().Ship.available);
            Assert.True(Shown("GUI/UISpeedUpShip"));
            coins = (int)items.Coins.Count;
            Run("click GUI/UISpeedUpShip/Close", "wait " + (Port().SecondsTillArrival + 10), "tap 14 4", "wait 3");
            Assert.True((int)items.Coins.Count > coins);
            Assert.False(Port().HaveCompleteQuests());
            var asked = Port().Requests.Select(r => r.Item.id).ToArray();

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.True(Port().IsRepaired);
            Assert.Equal(asked, Port().Requests.Select(r => r.Item.id).ToArray());
            Assert.False(Port().HaveCompleteQuests());
            Engine.Quit();
        }

        /// <summary>Job 31: the game quits while the port's rewards, just taken, fly out (before new requests come): after
        /// the restart a tap pays nothing again, and the desk waits for new goods.</summary>
        [Fact]
        public void PortRewardsTakenRightBeforeQuittingAreNotPaidAgain() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            Run("tap 14 4", "click GUI/UIRepairShip/OkButton", "wait 12", "tap 14 4", "wait 3", "tap 14 4", "frames 2");
            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            var coins = (int)Player.Current.Items.Coins.Count;
            Run("tap 14 4", "wait 3");
            Assert.Equal(coins, (int)Player.Current.Items.Coins.Count);
            Assert.False(Shown("Group/Player/Entities/Port/Box0/Done"));
            Engine.Quit();
        }

        static string At(EntityBase e) {
            var p = e.ViewObjectTransform.position;
            return FormattableString.Invariant($"{p.x} {p.z}");
        }


        // The town's own citizens, not the event's walkers of that kind (the snowman, Santa).
        static System.Collections.Generic.List<EntityCitizen> Citizens() =>
            Player.Current.Entities.GetEntities<EntityCitizen>().FindAll(c => c.GetType() == typeof(EntityCitizen));

        /// <summary>From level 2 citizens walk in and ask for goods; a tap on one opens its request, the asked goods dragged
        /// out of the window pay for the rewards and end its request; No turns another citizen's request down.</summary>
        [Fact]
        public void CitizensAskForGoodsAndPay() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            var items = Player.Current.Items;
            Assert.Empty(Citizens());
            items.AddItem(2, 20, null, Mimenia.SDK.Plugins.StatisticTag.SYSTEM);
            Engine.Wait(15);
            Assert.Equal(2, Player.Current.level);
            var citizens = Citizens();
            Assert.Equal(2, citizens.Count);
            Assert.All(citizens, c => Assert.NotNull(c.Quest));

            var citizen = citizens[0];
            var quest = citizen.Quest;
            var need = quest.tasks[0];
            items.AddItem(need.itemID, need.itemCount, null, Mimenia.SDK.Plugins.StatisticTag.SYSTEM);
            var had = items.ItemCount(need.itemID);
            var coins = (int)items.Coins.Count;
            Run("tap " + At(citizen));
            Assert.True(Shown("GUI/UIMobsInterface"));
            Assert.Equal($"{had}/{need.itemCount}",
                Engine.Find("GUI/UIMobsInterface/Needs/Items/Item 0/Count").GetComponent<UnityEngine.UI.Text>().text);
            Run("drag GUI/UIMobsInterface/Needs/Items/Item 0 " + At(citizen), "wait 1");
            Assert.False(Shown("GUI/UIMobsInterface"));
            Assert.Equal(had - need.itemCount, items.ItemCount(need.itemID));
            Assert.True((int)items.Coins.Count > coins);
            Assert.NotSame(quest, citizen.Quest);

            var other = citizens[1];
            Run("tap " + At(other), "click GUI/UIMobsInterface/No");
            Assert.Null(other.Quest);
            Assert.False(Shown("GUI/UIMobsInterface"));
            Engine.Quit();
        }
    }
}
