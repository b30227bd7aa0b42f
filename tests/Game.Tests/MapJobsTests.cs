using System;
using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Fences;
using Mimenia.SDK.Road;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
    /// <summary>The map and building jobs run from the start as a player runs them: clicks on the GUI, taps, drags
    /// and long presses on the map, waits.</summary>
    public class MapJobsTests {
        /// <summary>A new game from the start, loaded.</summary>
        static Player Boot() {
            Setup.Engine();
            TabItem.onClick = null; // the last run's shop window stays subscribed (one process runs every test)
            Start.Program.Boot();
            Run("wait 5");
            return Player.Current;
        }

        static string Run(params string[] lines) {
            var output = new StringWriter();
            foreach (var line in lines)
                Start.Program.Run(line, output);
            return output.ToString();
        }

        static string Text(string path) {
            var go = Start.Program.Find(path);
            return go != null && go.activeInHierarchy ? go.GetComponent<Text>().text : null;
        }

        static bool Active(string path) {
            var go = Start.Program.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static EntityBase At(Player player, float x, float z) =>
            player.Entities.GetEntities().FirstOrDefault(e => e.ViewObject != null
                && e.ViewObject.transform.position == new Vector3(x, 0, z));

        static GraphNode Node(double x, double z) =>
            AstarPath.active.astarData.gridGraph.GetNearest(new Vector3((float)x, 0, (float)z)).node;

        const string ShopItem = "GUI/ShopWindow/Scroll/Content/Item(Clone)";

        [Fact]
        public void ShopBuysAFountainAndPlacesIt() {
            var player = Boot();
            Run("click GUI/HUD/ShopButton");
            Assert.Equal("House", Text("GUI/ShopWindow/Title"));
            Assert.Equal("100", Text(ShopItem + "/Dragger/Price/Text"));
            // The mill and the sawmill stand on the map already (one each at most); the bakery comes at level 2.
            Run("click GUI/ShopWindow/Tabs/Tab 1");
            Assert.Equal("Limit reached", Text(ShopItem + "/Dragger/Saled"));
            Assert.Equal("Opens at level 2", Text(ShopItem + "#2/Dragger/Description"));

            Run("click GUI/ShopWindow/Tabs/Tab 3");
            Assert.Equal("Fountain", Text(ShopItem + "/Dragger/Name"));
            Run("drag " + ShopItem + " 17.5 11.2");
            Assert.False(Active("GUI/ShopWindow"));
            Assert.Equal("50", Text("GUI/UIConfirmBuyEntity/PricePanel/Text"));

            Run("click GUI/UIConfirmBuyEntity/Ok");
            Assert.False(Active("GUI/UIConfirmBuyEntity"));
            Assert.Equal(450, player.Items.ItemCount(0));
            Assert.Equal("450", Text("GUI/HUD/Coins/Count"));
            var fountain = player.Entities.GetEntities(EntityCategory.Decoration).Single();
            var spot = fountain.ViewObject.transform.position;
            Run("wait 1");
            Assert.Same(fountain.GetData<ComponentMapObjectData>().mapObject, Node(spot.x, spot.z).mapObject);
            // The shop opens again on the bought building's tab.
            Assert.Equal("Decoration", Text("GUI/ShopWindow/Title"));
        }

        [Fact]
        public void AHouseIsAConstructionUntilItsTimeIsUpAndATap() {
            var player = Boot();
            Run("click GUI/HUD/ShopButton", "drag " + ShopItem + " 17.5 11.2", "click GUI/UIConfirmBuyEntity/Ok",
                "click GUI/ShopWindow/CloseButton");
            Assert.Equal(400, player.Items.ItemCount(0));
            var site = player.Entities.GetEntities<EntityBuilder>().Single();
            var spot = site.ViewObject.transform.position;

            Run("wait 11", "tap " + spot.x + " " + spot.z);
            Assert.Empty(player.Entities.GetEntities<EntityBuilder>());
            Assert.Equal(2, player.Entities.GetEntities(EntityCategory.House).Count);
            Assert.IsAssignableFrom<EntityHouse>(At(player, spot.x, spot.z));
            Assert.Equal(5, player.Items.ItemCount(2));
        }

        [Fact]
        public void ALongPressTakesAHouseToBeFlippedAndMoved() {
            var player = Boot();
            var house = At(player, 6, 6);
            var map = house.GetData<ComponentMapObjectData>().mapObject;
            Run("longpress 6 6 1.1");
            Assert.Equal(Map.MapControlMode.Drag, Map.instance.currentMode);

            Run("click Group/Player/Entities/House/bubble node/Confirm/ButtonIcon(Clone)");
            Assert.True(map.IsFlipped);

            Run("drag 6 6 3 3");
            Assert.Equal(Map.MapControlMode.Normal, Map.instance.currentMode);
            Assert.Equal(new Vector3(3, 0, 3), map.transform.position);
            Assert.Same(map, Node(3, 3).mapObject);
            Assert.Null(Node(6, 6).mapObject);

            // Picked up and carried onto a locked zone, the house is refused there; let go, it takes the nearest free room.
            Assert.Contains("GUI/SoaringText/Label: The building can't be placed here", Run("longpress 3 3 1.1", "drag 3 3 3.5 3.5 24 8"));
            Assert.Equal(new Vector3(15, 0, 6), map.transform.position);
            Assert.Same(map, Node(15, 6).mapObject);

            // A drag that does not start on the house scrolls the view and ends the move.
            Run("longpress 15 6 1.1", "drag 15 6 -5 6");
            Assert.Equal(Map.MapControlMode.Normal, Map.instance.currentMode);
            Assert.Equal(new Vector3(15, 0, 6), map.transform.position);
        }

        [Fact]
        public void AHouseGoesIntoStorageAndBackOutAndASawmillIsSold() {
            var player = Boot();
            var house = At(player, 6, 6);
            // Picked up, carried onto the drop target and declined, the house goes back where it stood.
            Run("longpress 6 6 1.1", "drag 6 6 6.5 6.5 GUI/HUD/DropTargets/Store");
            Assert.Equal("Take this building off the map?", Text("GUI/UIMoveBuildingsInStorage/Question"));
            Run("click GUI/UIMoveBuildingsInStorage/NoButton");
            Assert.Same(house, At(player, 6, 6));
            Assert.Same(house.GetData<ComponentMapObjectData>().mapObject, Node(6.5, 6.5).mapObject);
            Run("longpress 6 6 1.1", "drag 6 6 6.5 6.5 GUI/HUD/DropTargets/Store", "click GUI/UIMoveBuildingsInStorage/OkButton", "frames 2");
            Assert.Empty(player.Entities.GetEntities(EntityCategory.House));
            Assert.Single(player.Entities.GetEntitiesInStorage(EntityCategory.House));
            Assert.False(Active("GUI/HUD/DropTargets"));

            // Back out through the shop, free and built at once.
            Run("click GUI/HUD/ShopButton");
            Assert.False(Engine.Find(ShopItem + "/Dragger/Price/Text").GetComponent<Text>().enabled);
            // The drag onto the drop target scrolled the view; the entry goes to the view's centre.
            var centre = GameCamera.instance.GetPivot();
            Run("drag " + ShopItem + " " + centre.x + " " + centre.z);
            var ghost = Map.instance.CurrenltyDragged.transform.position;
            Run("drag " + ghost.x + " " + ghost.z + " " + (ghost.x - 1) + " " + ghost.z);
            Assert.Single(player.Entities.GetEntities(EntityCategory.House));
            Assert.Empty(player.Entities.GetEntities<EntityBuilder>());
            Assert.Empty(player.Entities.GetEntitiesInStorage());
            Assert.Equal(500, player.Items.ItemCount(0));
            Assert.Equal(0, player.Items.ItemCount(2));

            // The sale's No and its X leave the sawmill where it stood; sold, it pays three quarters of its price.
            var sawmill = At(player, 10.5f, 2.5f);
            foreach (var button in new[] { "NoButton", "CloseButton" }) {
                Run("longpress 10.5 2.5 1.1", "drag 10.5 2.5 10 3 GUI/HUD/DropTargets/Sell", "click GUI/UISaleBuilding/" + button);
                Assert.Same(sawmill, At(player, 10.5f, 2.5f));
            }
            Run("longpress 10.5 2.5 1.1", "drag 10.5 2.5 10 3 GUI/HUD/DropTargets/Sell");
            Assert.Equal("Take this building off the map?", Text("GUI/UISaleBuilding/Question"));
            Assert.Equal("150", Text("GUI/UISaleBuilding/Price/Text"));
            Run("click GUI/UISaleBuilding/OkButton");
            Assert.Null(At(player, 10.5f, 2.5f));
            Assert.Equal(650, player.Items.ItemCount(0));
        }

        [Fact]
        public void ARoadIsLaidPaidForAndKeptOrCancelled() {
            var player = Boot();
            var road = TheRoad.Instance;
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + " 17.5 11.2", "wait 1");
            Assert.Single(road.Points);
            Assert.Equal("5", Text("GUI/UIRoadEditInterface/Price/Text"));

            // A tap on the map runs the road from its nearest cell to the tapped one.
            Run("click GUI/WindowBackground 6.5 9.5", "wait 1");
            int cells = road.Points.Count;
            Assert.True(cells >= 2);
            Assert.Equal((cells * 5).ToString(), Text("GUI/UIRoadEditInterface/Price/Text"));
            Assert.Equal(0u, Node(6.5, 9.5).Tag);
            Run("click GUI/UIRoadEditInterface/ConfirmButton");
            Assert.False(Active("GUI/UIRoadEditInterface"));
            Assert.Equal(500 - cells * 5, player.Items.ItemCount(0));
            Assert.Equal(1u, Node(6.5, 9.5).Tag);

            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + " 17.5 11.2",
                "click GUI/WindowBackground 10 3", "wait 1", "click GUI/UIRoadEditInterface/CancelButton");
            Assert.Equal(cells, road.Points.Count);
            Assert.Equal(500 - cells * 5, player.Items.ItemCount(0));

            // The road is saved and comes back with the next start.
            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Run("wait 5");
            Assert.Equal(cells, TheRoad.Instance.Points.Count);
            Assert.Equal(1u, Node(6.5, 9.5).Tag);

            // Roads bought until no free cell is left: the next one does not start, and none is laid off the map.
            player = Player.Current;
            int coins;
            do {
                coins = player.Items.ItemCount(0);
                Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + " 17.5 11.2", "wait 1",
                    "click GUI/UIRoadEditInterface/ConfirmButton");
            } while (player.Items.ItemCount(0) < coins);
            Assert.False(Active("GUI/UIRoadEditInterface"));
            Assert.All(TheRoad.Instance.Points.Values, p => Assert.NotEmpty(p.GetPointNodes()));
        }

        [Fact]
        public void AFootpathIsLaidToTheRoadAndALineOfItDeleted() {
            var player = Boot();
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + " 17.5 11.2", "wait 1",
                "click GUI/WindowBackground 6.5 9.5", "wait 1", "click GUI/UIRoadEditInterface/ConfirmButton");
            int coins = player.Items.ItemCount(0);

            var path = Mimenia.SDK.Road.Path.Instance;
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4");
            Assert.Equal("Footpath", Text(ShopItem + "#1/Dragger/Name"));
            Run("drag " + ShopItem + "#1 17.5 11.2", "wait 1", "click GUI/WindowBackground 3.5 3.5", "wait 1");
            // Cells on the road are free, the others cost 2 each.
            int paid = path.UnconfirmedPoints.Count(p => !TheRoad.Instance.Points.Values.Any(r => r.NodesContainPoint(p)));
            Assert.True(paid > 5);
            Assert.Equal((paid * 2).ToString(), Text("GUI/UIRoadEditInterface/Price/Text"));
            Run("click GUI/UIRoadEditInterface/ConfirmButton");
            Assert.Equal(coins - paid * 2, player.Items.ItemCount(0));
            Assert.Equal(3u, Node(3.5, 3.5).Tag);
            int cells = path.Points.Count;

            // A tap on the footpath offers to delete its line.
            Run("tap 3.5 3.5");
            Assert.True(Active("Path/DeleteButton"));
            Run("click Path/DeleteButton/Delete");
            Assert.Equal("Delete this road?", Text("GUI/UIConfirmAction/Question"));
            Run("click GUI/UIConfirmAction/ConfirmButton");
            Assert.False(Active("Path/DeleteButton"));
            Assert.True(path.Points.Count < cells);
            Assert.False(path.HavePoint(new RoadPoint(new Vector3(3.5f, 0, 3.5f), path).Point));
            Assert.Equal(0u, Node(3.5, 3.5).Tag);
        }

        [Fact]
        public void ZonesAreBoughtInOrderOneOnATimerThenOneAtOnce() {
            var player = Boot();
            var areas = AreaManager.instance;
            Assert.Equal("100", Text("AreaManager/Area2/Tag/Price"));

            // The first zone bought takes a minute.
            Run("tap 24 8");
            Assert.Equal("100", Text("GUI/UIExtendBigAreaInterface/Items/Item(Clone)/Count"));
            Run("click GUI/UIExtendBigAreaInterface/OkButton");
            Assert.Equal(400, player.Items.ItemCount(0));
            Assert.False(areas[1].Unlocked);
            // A tap shows its timer, its price (the last minute is free) and the ad button; an ad closed unrewarded
            // leaves it locked.
            Run("tap 24 8");
            var window = "GUI/UIProgressInterface";
            Assert.Equal("01:00", Text(window + "/Time"));
            Assert.Equal("Free", Text(window + "/SpeedUpButton/priceCount"));
            Assert.Equal("广告", Text(window + "/SpeedUpButton(Clone)/priceCount"));
            Assert.False(Active(window + "/SpeedUpButton(Clone)/Diamond"));
            Run("click " + window + "/SpeedUpButton(Clone)");
            Assert.False(areas[1].Unlocked);
            Assert.True(Active(window));
            // A rewarded ad (the test's switch) ends the wait.
            GarleTraSDK.ChannelAds.Common.ChannelAdsClient.TestAdsRewarded = true;
            try {
                Run("click " + window + "/SpeedUpButton(Clone)");
            } finally {
                GarleTraSDK.ChannelAds.Common.ChannelAdsClient.TestAdsRewarded = false;
            }
            Assert.False(Active(window));
            Run("tap 24 8");
            Assert.True(areas[1].Unlocked);
            // The reward is read from the step the zone completes in (the next one).
            Assert.Equal(15, player.Items.ItemCount(2));
            Assert.Null(Text("AreaManager/Area1/Tag/Price"));
            Run("tap 24 24");
            Assert.Equal("Level 2 is needed", Text("GUI/SoaringText/Label"));

            // The next one costs the next step's price and opens at once, with its step's reward.
            Assert.Equal("300", Text("AreaManager/Area2/Tag/Price"));
            Run("tap 8 24");
            Assert.Equal("300", Text("GUI/UIExtendBigAreaInterface/Items/Item(Clone)/Count"));
            Run("click GUI/UIExtendBigAreaInterface/OkButton");
            Assert.True(areas[2].Unlocked);
            Assert.Equal(100, player.Items.ItemCount(0));
            Assert.Equal(20, player.Items.ItemCount(2));
            Assert.True(Map.NodeIsAvailable(player.Entities.GetEntities(EntityCategory.House)[0].GetData<ComponentMapObjectData>().mapObject,
                Node(8.5, 24.5)));

            // Its reward made level 2, which the last zone needs.
            Run("tap 24 24");
            Assert.Equal("1000", Text("GUI/UIExtendBigAreaInterface/Items/Item(Clone)/Count"));
            Assert.False(areas[3].Unlocked);
        }

        [Fact]
        public void FencesDroppedOnTwoHousesGoRoundThemStayOverASaveAndAreDeleted() {
            var player = Boot();
            // The fence appears on the map; picked up, it is dropped on the house and paid.
            void Fence(EntityBase house) {
                int coins = player.Items.ItemCount(0);
                Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 3");
                Assert.Equal("Fence", Text(ShopItem + "#1/Dragger/Name"));
                Run("drag " + ShopItem + "#1 17.5 11.2");
                var ghost = Map.instance.CurrenltyDragged.transform.position;
                var at = house.ViewObject.transform.position;
                Run(FormattableString.Invariant($"drag {ghost.x} {ghost.z} {ghost.x - 0.3f} {ghost.z} {at.x} {at.z}"), "wait 1",
                    "click GUI/ShopWindow/CloseButton");
                Assert.Equal(coins - 40, player.Items.ItemCount(0));
                Assert.True(HouseFenceBuilder.Instance.FenceExists(house.ID, 101));
            }

            // A footpath from a road to (3.5, 3.5) runs through the ring round the house: its fence gets a gate there.
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + " 17.5 11.2", "wait 1",
                "click GUI/WindowBackground 6.5 9.5", "wait 1", "click GUI/UIRoadEditInterface/ConfirmButton",
                "click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + "#1 17.5 11.2", "wait 1",
                "click GUI/WindowBackground 3.5 3.5", "wait 1", "click GUI/UIRoadEditInterface/ConfirmButton");
            var house = At(player, 6, 6);
            Fence(house);
            // A second house, and a fence for it.
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 0", "drag " + ShopItem + " 17.5 11.2",
                "click GUI/UIConfirmBuyEntity/Ok", "click GUI/ShopWindow/CloseButton", "wait 11");
            var site = player.Entities.GetEntities<EntityBuilder>().Single().ViewObject.transform.position;
            Run(FormattableString.Invariant($"tap {site.x} {site.z}"));
            var second = At(player, site.x, site.z);
            Fence(second);
            Assert.Empty(player.Entities.GetEntities<EntityBuilder>());
            Assert.True(HouseFenceBuilder.Instance.transform.childCount > 32);

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            TabItem.onClick = null;
            Start.Program.Boot();
            Run("wait 5");

            // Both stay; a tap on a fence tile offers to delete that fence.
            foreach (var (h, tile) in new[] { (house, "3.5 6.5"), (second, "15.5 13.5") }) {
                Assert.True(HouseFenceBuilder.Instance.FenceExists(h.ID, 101));
                Run("tap " + tile);
                Assert.True(Active("HouseFenceBuilder/DeleteButton"));
                Run("click HouseFenceBuilder/DeleteButton/Delete", "click GUI/UIConfirmAction/ConfirmButton", "frames 2");
                Assert.False(HouseFenceBuilder.Instance.FenceExists(h.ID));
            }
            Assert.Equal(1, HouseFenceBuilder.Instance.transform.childCount);
        }

        [Fact]
        public void HousesFillTheTownUpToItsLimitAndTheTownIsRenamed() {
            var player = Boot();
            Run("click GUI/HUD/Population");
            Assert.Equal("30", Text("GUI/UIHintInterface/People/Current"));
            Assert.Equal("100", Text("GUI/UIHintInterface/People/Max"));
            Run("click GUI/UIHintInterface/CloseButton");

            // Houses under construction count: a third new one would make 120 of 100.
            for (int i = 0; i < 2; i++)
                Run("click GUI/HUD/ShopButton", "drag " + ShopItem + " 17.5 11.2", "click GUI/UIConfirmBuyEntity/Ok",
                    "click GUI/ShopWindow/CloseButton");
            Assert.Equal(2, player.Entities.GetEntities<EntityBuilder>().Count);
            Run("click GUI/HUD/ShopButton");
            Assert.Equal("Not enough room for citizens ", Text(ShopItem + "/Dragger/Description"));
            Run("drag " + ShopItem + " 17.5 11.2");
            Assert.Equal(2, player.Entities.GetEntities<EntityBuilder>().Count);

            // A fountain makes room for 20 more.
            Run("click GUI/ShopWindow/Tabs/Tab 3", "drag " + ShopItem + " 17.5 11.2", "click GUI/UIConfirmBuyEntity/Ok",
                "click GUI/ShopWindow/Tabs/Tab 0", "wait 11");
            Assert.Equal(120, player.Population.Limit);
            Run("drag " + ShopItem + " 17.5 11.2", "click GUI/UIConfirmBuyEntity/Ok", "click GUI/ShopWindow/CloseButton", "wait 11");
            Assert.Equal(3, player.Entities.GetEntities<EntityBuilder>().Count);
            foreach (var site in player.Entities.GetEntities<EntityBuilder>())
                Run("tap " + site.ViewObject.transform.position.x + " " + site.ViewObject.transform.position.z);
            Assert.Equal(120, player.Population.Value);
            Run("click GUI/HUD/Population");
            Assert.Equal("120", Text("GUI/UIHintInterface/People/Current"));
            Assert.Equal("The town is full: build more room for citizens", Text("GUI/UIHintInterface/Attention"));
            Run("click GUI/UIHintInterface/CloseButton");

            // The town's sign is renamed through its window; the name is kept in the save.
            Run("tap 11.5 14.5", "type GUI/BillboardInterface/Input Sunnyvale", "click GUI/BillboardInterface/OkButton");
            Assert.False(Active("GUI/BillboardInterface"));
            Assert.Equal("Sunnyvale", Start.Program.Find("Group/Player/Entities/Billboard/Sign").GetComponent<TextMesh>().text);
            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            TabItem.onClick = null;
            Start.Program.Boot();
            Run("wait 5", "click GUI/HUD/Population");
            Assert.Equal("Sunnyvale", Text("GUI/UIHintInterface/Title"));
        }
    }
}
