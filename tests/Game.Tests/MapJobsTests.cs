using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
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

        static void Run(params string[] lines) {
            foreach (var line in lines)
                Start.Program.Run(line, TextWriter.Null);
        }

        static string Text(string path) {
            var go = Engine.Find(path);
            return go != null && go.activeInHierarchy ? go.GetComponent<Text>().text : null;
        }

        static bool Active(string path) {
            var go = Engine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static EntityBase At(Player player, float x, float z) =>
            player.Entities.GetEntities().FirstOrDefault(e => e.ViewObject != null
                && e.ViewObject.transform.position == new Vector3(x, 0, z));

        static GraphNode Node(float x, float z) =>
            AstarPath.active.astarData.gridGraph.GetNearest(new Vector3(x, 0, z)).node;

        const string ShopItem = "GUI/ShopWindow/Scroll/Content/Item(Clone)";

        [Fact]
        public void ShopBuysAFountainAndPlacesIt() {
            var player = Boot();
            Run("click GUI/HUD/ShopButton");
            Assert.Equal("House", Text("GUI/ShopWindow/Title"));
            Assert.Equal("100", Text(ShopItem + "/Dragger/Price/Text"));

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

            // Onto a locked zone the house does not go.
            Run("longpress 3 3 1.1", "drag 3 3 24 8");
            Assert.Equal(new Vector3(3, 0, 3), map.transform.position);
        }

        [Fact(Skip = "TODO h-ja: `drag PATH X Z` now takes a world point (merged with h-jc's drag); the shop drag's target needs adapting")]
        public void AHouseGoesIntoStorageAndBackOutAndAFieldIsSold() {
            var player = Boot();
            Run("longpress 6 6 1.1", "drag 6 6 GUI/HUD/DropTargets/Store");
            Run("click GUI/UIMoveBuildingsInStorage/NoButton");
            Assert.Single(player.Entities.GetEntities(EntityCategory.House));
            Run("longpress 6 6 1.1", "drag 6 6 GUI/HUD/DropTargets/Store", "click GUI/UIMoveBuildingsInStorage/OkButton", "frames 2");
            Assert.Empty(player.Entities.GetEntities(EntityCategory.House));
            Assert.Single(player.Entities.GetEntitiesInStorage(EntityCategory.House));
            Assert.False(Active("GUI/HUD/DropTargets"));

            // Back out through the shop, free and built at once.
            Run("click GUI/HUD/ShopButton");
            Assert.False(Engine.Find(ShopItem + "/Dragger/Price/Text").GetComponent<Text>().enabled);
            Run("drag " + ShopItem + " 3 3", "tap 3 3");
            Assert.Single(player.Entities.GetEntities(EntityCategory.House));
            Assert.Empty(player.Entities.GetEntities<EntityBuilder>());
            Assert.Empty(player.Entities.GetEntitiesInStorage());
            Assert.Equal(500, player.Items.ItemCount(0));
            Assert.Equal(0, player.Items.ItemCount(2));

            Run("longpress 11 6 1.1", "drag 11 6 GUI/HUD/DropTargets/Sell");
            Assert.Equal("15", Text("GUI/UISaleBuilding/Price/Text"));
            Run("click GUI/UISaleBuilding/OkButton");
            Assert.Empty(player.Entities.GetEntities(EntityCategory.Farm));
            Assert.Equal(515, player.Items.ItemCount(0));
        }

        [Fact]
        public void ARoadIsLaidPaidForAndKeptOrCancelled() {
            var player = Boot();
            var road = TheRoad.Instance;
            Run("click GUI/HUD/ShopButton", "click GUI/ShopWindow/Tabs/Tab 4", "drag " + ShopItem + " 17.5 11.2", "wait 1");
            Assert.Single(road.Points);
            Assert.Equal("5", Text("GUI/UIRoadEditInterface/Price/Text"));

            // A tap on the map runs the road from its nearest cell to the tapped one.
            Run("click GUI/WindowBackground 10 12", "wait 1");
            int cells = road.Points.Count;
            Assert.True(cells > 5);
            Assert.Equal((cells * 5).ToString(), Text("GUI/UIRoadEditInterface/Price/Text"));
            Assert.Equal(0u, Node(10, 12).Tag);
            Run("click GUI/UIRoadEditInterface/ConfirmButton");
            Assert.False(Active("GUI/UIRoadEditInterface"));
            Assert.Equal(500 - cells * 5, player.Items.ItemCount(0));
            Assert.Equal(1u, Node(10, 12).Tag);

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
            Assert.Equal(1u, Node(10, 12).Tag);
        }
    }
}
