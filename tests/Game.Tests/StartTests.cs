using System.IO;
using Mimenia.SDK;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    /// <summary>The game started as the start starts it: the boot scene's Preloader loads the game scene, the Player
    /// loads and the loading screen goes; quitting saves, and the next start loads that save.</summary>
    public class StartTests {
        [Fact]
        public void TheGameStartsWithANewPlayerAndTheNextStartLoadsItsSave() {
            var data = Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(30);

            var player = Player.Current;
            Assert.NotNull(player);
            Assert.True(player.Loaded);
            Assert.True(player.IsNewProfile);
            Assert.Equal(1, player.level);
            Assert.Equal(500, (int)player.Items.Coins.Count);
            Assert.Equal(20, (int)player.Items.Gems.Count);
            Assert.Null(Engine.Find("Preloader"));
            Assert.Equal("500", Engine.Find("GUI/HUD/Coins/Count").GetComponent<UnityEngine.UI.Text>().text);
            Assert.Equal("1", Engine.Find("GUI/HUD/Experience/Level").GetComponent<UnityEngine.UI.Text>().text);

            player.Items.Coins.Count = 777;
            Engine.Quit();
            Assert.Contains("data_0", File.ReadAllText(Path.Combine(data, "prefs.json")));

            // The next start, as a new process makes it on the same data folder.
            Setup.NewRun(Setup.Assets);
            Start.Program.Boot();
            Engine.Wait(30);

            player = Player.Current;
            Assert.True(player.Loaded);
            Assert.False(player.IsNewProfile);
            Assert.Equal(777, (int)player.Items.Coins.Count);
            Assert.Equal("777", Engine.Find("GUI/HUD/Coins/Count").GetComponent<UnityEngine.UI.Text>().text);
            Engine.Quit();
        }
    }
}
