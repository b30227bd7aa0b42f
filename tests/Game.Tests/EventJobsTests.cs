using System.IO;
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests {
    /// <summary>The event jobs (tourists, trader, pets, grot, daily bonus, winter, repairs, roulette, bigfoot) run
    /// from the start as a player runs them: taps on the map, clicks on windows, waits.</summary>
    public class EventJobsTests {
        static readonly TextWriter Screen = TextWriter.Null;

        static void Boot() {
            Setup.Engine();
            Start.Program.Boot();
            Engine.Wait(20);
            Assert.True(Player.Current.Loaded);
        }

        static void Run(params string[] commands) {
            foreach (var command in commands)
                Start.Program.Run(command, Screen);
        }

        static string Text(string path) => Engine.Find(path).GetComponent<Text>().text;

        static bool Shown(string path) {
            var go = Engine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        [Fact]
        public void TheDailyBonusIsTakenOnceADay() {
            Boot();
            Run("tap 2 13", "frames 3");
            Assert.True(Shown("GUI/UIDailyBonus/Take/TakeButton"));
            Assert.Equal("Take your daily bonus!", Text("GUI/UIDailyBonus/Description"));

            Run("click GUI/UIDailyBonus/Take/TakeButton", "wait 3");
            Assert.False(Shown("GUI/UIDailyBonus"));
            Assert.Equal(560, (int)Player.Current.Items.Coins.Count);
            Assert.Equal("560", Text("GUI/HUD/Coins/Count"));

            Run("tap 2 13", "frames 3");
            Assert.False(Shown("GUI/UIDailyBonus/Take/TakeButton"));
            Run("click GUI/UIDailyBonus/closeButton", "wait 3");
            Assert.Equal(560, (int)Player.Current.Items.Coins.Count);
            Engine.Quit();
        }
    }
}
