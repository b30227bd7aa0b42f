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

        static EntityGarbage GarbageAt(float x) =>
            Player.Current.Entities.GetEntities(e => e is EntityGarbage && System.Math.Abs(e.ViewObjectPosition.x - x) < 0.01f)
                .OfType<EntityGarbage>().FirstOrDefault();

        /// <summary>Job 27: a tap on a bush opens the garbage window; the axe dragged onto the bush takes one axe and
        /// one life and closes the window; the last life removes the bush. A half-cleared bush keeps its lives over a
        /// save and load.</summary>
        [Fact]
        public void GarbageIsClearedWithToolsDraggedOntoIt() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            const int axe = 400;
            Assert.Equal(2, GarbageAt(2).Lives);
            Run("tap 2 12");
            Assert.True(Engine.Find("GUI/UIGarbageInterface").activeSelf);
            Assert.Equal("2", Engine.Find("GUI/UIGarbageInterface/Items/Item 0/Count").GetComponent<UnityEngine.UI.Text>().text);
            Run("drag GUI/UIGarbageInterface/Items/Item 0 2 12", "wait 1");
            Assert.Equal(1, GarbageAt(2).Lives);
            Assert.Equal(1, Player.Current.Items.ItemCount(axe));
            Assert.False(Engine.Find("GUI/UIGarbageInterface").activeSelf);

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.Equal(1, GarbageAt(2).Lives);
            Assert.Equal(2, GarbageAt(4).Lives);

            Run("tap 2 12", "drag GUI/UIGarbageInterface/Items/Item 0 2 12", "wait 1");
            Assert.Null(GarbageAt(2));
            Assert.Equal(0, Player.Current.Items.ItemCount(axe));
            Engine.Quit();
        }

        /// <summary>Job 28: a tap on the rocks opens the clearing window; the pick swiped over the pieces clears them,
        /// gives the rocks' items and removes them for good (also after a load); a swipe that misses leaves them.</summary>
        [Fact]
        public void ObstaclesAreClearedBySwiping() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(5);
            var stone = Player.Current.Items.ItemCount(4);
            Run("tap 10 12");
            Assert.True(Engine.Find("GUI/UIClearableObject").activeSelf);

            Run("drag GUI/UIClearableObject/Items/Item 0 7 14", "wait 1");
            Assert.True(Engine.Find("GUI/UIClearableObject/Items/Item 0").activeInHierarchy);
            Assert.NotNull(Player.Current.Entities.GetEntities(e => e is EntityClearable).FirstOrDefault());
            Assert.Equal(stone, Player.Current.Items.ItemCount(4));

            Run("drag GUI/UIClearableObject/Items/Item 0 9 12 10 12 11 12", "wait 1");
            Assert.Null(Player.Current.Entities.GetEntities(e => e is EntityClearable).FirstOrDefault());
            Assert.Equal(stone + 5, Player.Current.Items.ItemCount(4));
            Assert.False(Engine.Find("GUI/UIClearableObject").activeSelf);
            Engine.Wait(4);
            Assert.Null(Engine.Find("Group/Player/Entities/Rocks"));

            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(5);
            Assert.Null(Player.Current.Entities.GetEntities(e => e is EntityClearable).FirstOrDefault());
            Engine.Quit();
        }
    }
}
