using System.IO;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Networking;
using UnityEngine;
using Xunit;

namespace Game.Tests {
    /// <summary>The quest, tutorial, achievement, social and service jobs, run from the start as a player runs them:
    /// clicks on the screen's objects, waits, and what the screen then shows.</summary>
    public class SocialJobsTests : System.IDisposable {
        readonly StringWriter screen = new StringWriter();

        public void Dispose() => Engine.Quit();

        /// <summary>A new game from the start, on an empty data folder (plus the files given), run until loaded.</summary>
        string Boot(params (string file, string text)[] files) {
            var data = Setup.Engine();
            foreach (var (file, text) in files)
                File.WriteAllText(Path.Combine(data, file), text);
            Forget();
            Start.Program.Boot();
            Engine.Wait(10);
            Assert.True(Player.Current.Loaded);
            return data;
        }

        /// <summary>The game quits and starts again on the same data folder, as a new process (after `between`, run on the
        /// saved prefs).</summary>
        static void Restart(System.Action between = null) {
            Engine.Quit();
            Setup.NewRun(Setup.Assets);
            between?.Invoke();
            Forget();
            Start.Program.Boot();
            Engine.Wait(10);
        }

        /// <summary>What a former run left in static memory: the tutorial roots it ran, the friends and Facebook login it
        /// had, the quest database it read first, the banner router's countdown.</summary>
        static void Forget() {
            Mimenia.SDK.Tutorial.TutorialBase.Active.Clear();
            Mimenia.SDK.SocialPlatforms.SocialManager.friends.Clear();
            Mimenia.SDK.SocialPlatforms.SocialManager.player = null;
            Facebook.Unity.FB.LogOut();
            typeof(QuestDatabase).GetField("instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            typeof(Mimenia.SDK.BannerRouter.BannerRouter).GetField("_timer", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, float.MaxValue);
        }

        void Run(params string[] lines) {
            foreach (var line in lines)
                Start.Program.Run(line, screen);
        }

        static string Text(string path) {
            var go = Engine.Find(path);
            Assert.True(go != null && go.activeInHierarchy, path + " is not shown");
            return go.GetComponent<UnityEngine.UI.Text>().text;
        }

        static bool Shown(string path) {
            var go = Engine.Find(path);
            return go != null && go.activeInHierarchy;
        }

        static int Count(int id) => Player.Current.Items.ItemCount(id);

        /// <summary>Begins the house and the woodpile quests from the notice, goes through the woodpile's tutorial and takes
        /// its reward (40 coins, 5 experience) in its window.</summary>
        void TakeWoodpileReward() {
            Run("click GUI/QuestNotice/Panel/AcceptButton", "wait 1", "click GUI/QuestNotice/Panel/AcceptButton", "wait 1",
                "click GUI/UITutorialInterface/Panel/NextButton", "click GUI/UITutorialInterface/Panel/NextButton", "wait 1",
                "click GUI/Quests/List/Quest(Clone)", "wait 1", "click GUI/QuestsInterface/TakeButton", "wait 2");
        }

        /// <summary>The notice offers the quests one after another; each one begun gets a button on the HUD, whose
        /// window shows the objective's progress and the rewards; with two quests done at once, each one's take button
        /// pays its rewards.</summary>
        [Fact]
        public void QuestIsBegunFromTheNoticeTrackedOnTheHudAndItsRewardTakenInTheWindow() {
            Boot();
            Assert.Equal("A roof for the first family", Text("GUI/QuestNotice/Panel/Title"));
            Run("click GUI/QuestNotice/Panel/AcceptButton", "wait 1");
            Assert.Equal("A woodpile for winter", Text("GUI/QuestNotice/Panel/Title"));
            Run("click GUI/QuestNotice/Panel/AcceptButton", "wait 1");
            Run("click GUI/UITutorialInterface/Panel/NextButton", "click GUI/UITutorialInterface/Panel/NextButton", "wait 1");
            var quests = Player.Current.Quests;
            var woodpile = QuestDatabase.Instance[600];
            Assert.True(quests.IsPlaying(woodpile));
            Assert.True(quests.IsPlaying(QuestDatabase.Instance[0]));
            Assert.Equal(2, Engine.Find("GUI/Quests/List").GetComponent<GUIList>().count);

            // The woodpile's objective (10 wood held) is met from the start; a second house built meets the house quest's.
            Run("click GUI/HUD/ShopButton", "drag GUI/ShopWindow/Scroll/Content/Item(Clone) 13 14", "click GUI/UIConfirmBuyEntity/Ok",
                "click GUI/ShopWindow/CloseButton", "wait 11", "tap 13 14", "wait 1");
            var coins = Count(0);

            // The woodpile's button comes first (Character list).
            Run("click GUI/Quests/List/Quest(Clone)", "wait 1");
            Assert.Equal("A woodpile for winter", Text("GUI/QuestsInterface/Title"));
            Assert.Equal("10 / 10", Text("GUI/QuestsInterface/Goals/Line(Clone)/Progress"));
            Assert.True(Engine.Find("GUI/QuestsInterface/Goals/Line(Clone)/Done").GetComponent<UnityEngine.UI.Image>().enabled);
            Assert.Equal("40", Text("GUI/QuestsInterface/Rewards/Reward(Clone)/Count"));
            Run("click GUI/QuestsInterface/TakeButton", "wait 2");
            Assert.False(Shown("GUI/QuestsInterface"));
            Assert.Equal(coins + 40, Count(0));
            Assert.True(quests.IsComplete(woodpile));
            Assert.Single(Engine.Find("GUI/Quests/List").GetComponent<GUIList>());

            Run("click GUI/Quests/List/Quest(Clone)", "wait 1");
            Assert.Equal("A roof for the first family", Text("GUI/QuestsInterface/Title"));
            Assert.Equal("Build: House", Text("GUI/QuestsInterface/Goals/Line(Clone)/Text"));
            Assert.Equal("2 / 2", Text("GUI/QuestsInterface/Goals/Line(Clone)/Progress"));
            Assert.Equal("50", Text("GUI/QuestsInterface/Rewards/Reward(Clone)/Count"));
            Run("click GUI/QuestsInterface/TakeButton", "wait 2");
            Assert.False(Shown("GUI/QuestsInterface"));
            Assert.Equal(coins + 90, Count(0));
        }

        /// <summary>The woodpile quest opens with a tutorial: a text panel waits for Next, a hand points at a HUD
        /// object, the second text's Next ends the tutorial (hand gone, panel closed) and the quest goes on to its objective.</summary>
        [Fact]
        public void TutorialTalksPointsAndHandsOnToTheQuest() {
            Boot();
            Run("click GUI/QuestNotice/Panel/AcceptButton", "wait 1", "click GUI/QuestNotice/Panel/AcceptButton", "wait 1");
            var order = Player.Current.Quests.GetActive(QuestDatabase.Instance[600]);
            Assert.Equal("Intro", order.Active.name);
            Assert.Single(Engine.Find("GUI/Quests/List").GetComponent<GUIList>());   // a talk stage gets no quest button
            Assert.Equal("Hello, mayor! Winter is coming and the town needs wood.", Text("GUI/UITutorialInterface/Panel/Text"));
            Assert.Null(Engine.Find("GUI/TutorialHand(Clone)"));
            Run("wait 2");
            Assert.Equal("Intro", order.Active.name);                                // nothing goes on without Next

            Run("click GUI/UITutorialInterface/Panel/NextButton", "wait 1");
            Assert.Equal("Your coins pay for wood and buildings. Keep 10 wood in the barn!", Text("GUI/UITutorialInterface/Panel/Text"));
            var hand = Engine.Find("GUI/TutorialHand(Clone)");
            Assert.True(hand != null && hand.activeInHierarchy);
            Assert.Equal(Engine.Find("GUI/HUD/Coins").transform.position, hand.transform.position);

            Run("click GUI/UITutorialInterface/Panel/NextButton", "wait 1");
            Assert.Null(Engine.Find("GUI/TutorialHand(Clone)"));
            Assert.False(Shown("GUI/UITutorialInterface"));
            Assert.Equal("Store", order.Active.name);
            Assert.Equal(2, Engine.Find("GUI/Quests/List").GetComponent<GUIList>().Count());
        }

        /// <summary>The analytics hear the game: a finished load and each quest stage ended go to Firebase (the
        /// stand-in writes them to standard error), with the player's level, coins and gems.</summary>
        [Fact]
        public void AnalyticsLogTheLoadAndTheQuestStagesEnded() {
            var error = System.Console.Error;
            var log = new StringWriter();
            System.Console.SetError(log);
            try {
                Boot();
                TakeWoodpileReward();
            } finally {
                System.Console.SetError(error);
            }
            Assert.Equal(new[] {
                "Analytics event: load_complete {level=1, Coins=500, Gems=20}",
                "Analytics event: end_Woodpile_0",       // the tutorial stage
                "Analytics event: end_Woodpile_1",       // the objective and its reward
            }, log.ToString().Split(System.Environment.NewLine).Where(l => l.StartsWith("Analytics event: ")));
        }

        /// <summary>A save made by build 0.9 and loaded by this build (1.0) frees the area that 1.0 needs: the field
        /// inside it goes to storage, the house outside stays, and a notice tells the player. A save of 1.0 is left alone.</summary>
        [Fact]
        public void NewerBuildMovesTheBuildingsInItsAreaToStorageOnce() {
            Boot();
            var field = Player.Current.Entities.GetEntities().Find(e => e.EntityData.name == "Field");
            Assert.NotNull(field);
            Restart(() => {                                 // the save as build 0.9 wrote it
                ServerDataTransfer.getDataFromPref("CityBuilderFile", "data_0");
                var save = new System.Collections.Generic.Dictionary<string, string>(ServerDataTransfer.GetCachedString("CityBuilderFile")) { ["ver"] = "0.9" };
                ServerDataTransfer.SaveDataOnPref("CityBuilderFile", save, "data_0");
                PlayerPrefs.Save();
            });
            var entities = Player.Current.Entities;
            Assert.Null(entities.GetEntities().Find(e => e.EntityData.name == "Field"));
            Assert.Equal("Field", Assert.Single(entities.GetEntitiesInStorage()).name);   // the field alone
            Assert.NotNull(entities.GetEntities().Find(e => e.EntityData.name == "House"));
            Assert.Equal("The town was rebuilt: buildings in the way were moved to your storage.",
                Text("GUI/UITutorialInterface/Panel/Text"));
            Run("click GUI/UITutorialInterface/Panel/NextButton");
            Assert.False(Shown("GUI/UITutorialInterface"));

            Restart();                                      // saved by build 1.0: nothing more happens
            Assert.Equal("Field", Assert.Single(Player.Current.Entities.GetEntitiesInStorage()).name);
            Assert.False(Shown("GUI/UITutorialInterface"));
        }

        /// <summary>The page's messages reach the gateway, which lives through the scene change: "pause" saves the
        /// game of a player above level 4 (not below, nor while the bank is open), "unpause" lets time run again.</summary>
        [Fact]
        public void PageMessagesPauseSaveAndUnpauseResumes() {
            var data = Boot();
            var prefs = Path.Combine(data, "prefs.json");
            Assert.NotNull(GameObject.Find("WebGLGateway"));
            var bank = new GameObject("UIBank").AddComponent<UIBank>();    // the bank window, closed
            bank.gameObject.SetActive(false);
            Run("message WebGLGateway ExtMessage pause");
            Assert.False(File.Exists(prefs) && File.ReadAllText(prefs).Contains("data_0"));   // level 1: no save

            Player.Current.level = 5;
            bank.gameObject.SetActive(true);
            Run("message WebGLGateway ExtMessage pause");
            Assert.False(File.Exists(prefs) && File.ReadAllText(prefs).Contains("data_0"));   // the bank is open
            bank.gameObject.SetActive(false);
            Run("message WebGLGateway ExtMessage pause");
            Assert.Contains("data_0", File.ReadAllText(prefs));

            Time.timeScale = 0;
            Run("message WebGLGateway ExtMessage unpause");
            Assert.Equal(1, Time.timeScale);
        }

        /// <summary>Tapjoy is not connected: the offers button tells that there is no connection, and no currency
        /// comes (no grant window, no gems). Connected with a balance (the test's switch), the balance shows in the Tapjoy
        /// window, and taking it adds it to the gems, once.</summary>
        [Fact]
        public void OffersButtonTellsThatTapjoyIsNotConnectedAndABalanceComesAsGems() {
            Boot();
            var gems = Count(1);
            Run("click GUI/OffersButton");
            Assert.Equal("No connection to the offers. Try again later.", Text("GUI/SoaringText/Label"));
            Run("wait 5");
            Assert.Null(Engine.Find("GUI/UITapJoy"));
            Assert.Equal(gems, Count(1));

            TapjoyUnity.Tapjoy.TestConnect(30);
            Run("frames 1");
            Assert.Equal("Free gems", Text("GUI/UITapJoy/Title"));
            Assert.Equal("30", Text("GUI/UITapJoy/Count"));
            Run("click GUI/UITapJoy/GetRewardButton", "wait 1");
            Assert.False(Shown("GUI/UITapJoy"));
            Assert.Equal(gems + 30, Count(1));
            TapjoyUnity.Tapjoy.GetCurrencyBalance();         // all spent: nothing more comes
            Run("wait 1");
            Assert.False(Shown("GUI/UITapJoy"));
            Assert.Equal(gems + 30, Count(1));
        }

        /// <summary>The banner router asks its server (on this machine, not there) and gets no banners, so none is
        /// shown; its timed banner slot still comes, at the end of a five-minute countdown that finds the player at level 4,
        /// and saves the game.</summary>
        [Fact]
        public void BannerRouterGetsNoBannersOfflineAndItsTimedSlotSaves() {
            Boot();
            Run("wait 301");
            Assert.NotNull(Mimenia.SDK.BannerRouter.BannerRouter.instance);
            Assert.Empty(Mimenia.SDK.BannerRouter.BannerRouter.banners);
            var saves = 0;
            System.Action<Player> saved = p => saves++;
            Player.OnSaved += saved;
            try {
                Player.Current.level = 4;
                Run("frames 3");
                Assert.Equal(0, saves);                     // a new countdown began at 300 s: the slot comes at its end
                Run("wait 279");
                saves = 0;
                Run("wait 15");
                Assert.Equal(2, saves);                     // the IAP wrapper's 20-second save and the slot's
                Run("wait 10");
                Assert.Empty(Mimenia.SDK.BannerRouter.BannerRouter.banners);
            } finally {
                Player.OnSaved -= saved;
            }
        }

        const string Ann = "{\"id\":\"100\",\"name\":\"Ann Local\",\"friends\":[{\"id\":\"101\",\"name\":\"Bob Local\"}";

        static void ClickObject(GameObject go) =>
            UnityEngine.EventSystems.ExecuteEvents.Execute(go, new UnityEngine.EventSystems.PointerEventData(
                UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);

        /// <summary>Bob's Facebook user, and his node in Ann's database: level 3, one gift request.</summary>
        const string Bob = "{\"id\":\"101\",\"name\":\"Bob Local\",\"friends\":[{\"id\":\"100\",\"name\":\"Ann Local\"}]}";
        const string BobNode = "{\"101\":{\"level\":3,\"gifts\":{\"g1\":{\"entity\":\"g1\",\"sender\":\"101\",\"date\":0,\"state\":\"1\"}}}}";

        /// <summary>Bob, signed in, sends his town to the game's server (its stand-in) as his game loads. Ann sees
        /// only the bot in her friends bar before logging in; the Facebook quest's login brings her friends; Cid, with no
        /// level, can't be visited; Bob, at level 3 in the database, can: his town shows, and the HUD's Home button brings
        /// hers back. The bot's town is not on the server: its visit tells so, and Ann stays home.</summary>
        [Fact]
        public void FriendsTownComesFromTheServerAndHomeBringsTheOwnBack() {
            var server = ProfileServer.Program.Start(Path.Combine(Path.GetTempPath(), "game-tests-" + System.Guid.NewGuid().ToString("N")), "http://127.0.0.1:0");
            System.Environment.SetEnvironmentVariable("GAME_SERVER", server.Urls.First() + "/");
            try {
                Boot(("facebook.json", Bob));
                Run("click GUI/FacebookButton", "click GUI/UISuperFriendly/Quest1", "wait 1");
                Restart();                                          // signed in as the game loads: it sends the town

                Boot(("facebook.json", Ann + ",{\"id\":\"102\",\"name\":\"Cid\"}]}"), ("firebase.json", BobNode));
                Run("click GUI/FriendsButton", "wait 1");
                var icons = Engine.Find("GUI/UIFriendsInterface/List").GetComponent<GUIList>();
                Assert.Equal(new[] { "James Salevan" }, icons.Select(i => i.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text));

                Run("click GUI/FacebookButton", "click GUI/UISuperFriendly/Quest1", "wait 1");
                Assert.True(Mimenia.SDK.SocialPlatforms.SocialManager.facebookLoggedIn);
                Assert.Equal("Ann Local", Mimenia.SDK.SocialPlatforms.SocialManager.player.name);
                Run("click GUI/FriendsButton", "wait 1");
                Assert.Equal(new[] { "James Salevan", "Bob Local", "Cid" },
                    icons.Select(i => i.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text));

                ClickObject(icons[2].transform.Find("VisitButton").gameObject);
                Run("frames 1");
                Assert.Equal("This friend's town can't be visited yet.", Text("GUI/SoaringText/Label"));

                var home = Player.Current;
                Run("click GUI/UIFriendsInterface/List/Friend(Clone)#1/VisitButton", "wait 5");
                Assert.True(Shown("Group/Bob Local/Entities/House"));
                Assert.False(Shown("Group/Player/Entities/House"));
                Run("click GUI/HomeButton", "wait 5");
                Assert.Null(Engine.Find("Group/Bob Local"));
                Assert.True(Shown("Group/Player/Entities/House"));
                Assert.False(Shown("GUI/HomeButton"));
                Assert.Same(home, Player.Active);
                Assert.Equal("500", Text("GUI/HUD/Coins/Count"));

                Run("click GUI/FriendsButton", "wait 1", "click GUI/UIFriendsInterface/List/Friend(Clone)/VisitButton", "wait 5");
                Assert.Equal("Your friend's town could not be loaded.", Text("GUI/UIDialog/Message"));
                Run("click GUI/UIDialog/Buttons/Button 0", "wait 2");
                Assert.False(Shown("GUI/UIDialog"));
                Assert.Null(Engine.Find("Group/James Salevan"));
                Assert.Same(home, Player.Active);
                Assert.True(home.Loaded);
                Assert.Equal("500", Text("GUI/HUD/Coins/Count"));
            } finally {
                System.Environment.SetEnvironmentVariable("GAME_SERVER", null);
                ((System.IDisposable)server).Dispose();
            }
        }

        /// <summary>The Facebook quests go in order (login, forum, friends), each one paying its gems through the
        /// gift window; the friends' quest wants three friends; all done, the Facebook button goes, and the stage is saved:
        /// after a restart the button stays gone. A friend's gift request in the database shows on their icon.</summary>
        [Fact]
        public void FacebookQuestsPayTheirGemsInOrderOnce() {
            Boot(("facebook.json", Ann + ",{\"id\":\"102\",\"name\":\"Cid\"}]}"), ("firebase.json", BobNode));
            var gems = Count(1);
            Run("click GUI/FacebookButton", "click GUI/UISuperFriendly/Quest2", "wait 1");
            Assert.False(Shown("GUI/UIGemsGift"));                  // the forum before the login: nothing
            Run("click GUI/UISuperFriendly/Quest1", "click GUI/UISuperFriendly/Quest1", "wait 1");
            Assert.Equal("Log in with Facebook", Text("GUI/UIGemsGift/Title"));
            Run("click GUI/UIGemsGift/TakeButton", "wait 1");
            Assert.Equal(gems + 5, Count(1));
            Assert.True(Shown("GUI/UISuperFriendly/Quest1/Done"));
            Run("click GUI/UISuperFriendly/Quest1", "wait 1");
            Assert.False(Shown("GUI/UIGemsGift"));                  // done once
            Run("click GUI/UISuperFriendly/Quest2", "click GUI/UIGemsGift/TakeButton", "wait 1");
            Assert.Equal(gems + 8, Count(1));

            Run("click GUI/UISuperFriendly/Quest3", "wait 1");      // James, Bob and Cid: three friends
            Assert.Equal("Have 3 friends in the game", Text("GUI/UIGemsGift/Title"));
            Run("click GUI/UIGemsGift/TakeButton", "wait 1");
            Assert.Equal(gems + 18, Count(1));
            Assert.False(Shown("GUI/FacebookButton"));

            Run("click GUI/FriendsButton", "wait 1");
            var bob = Engine.Find("GUI/UIFriendsInterface/List").GetComponent<GUIList>()[1].transform;
            Assert.Equal("1", bob.Find("Requests/Count").GetComponent<UnityEngine.UI.Text>().text);
            Assert.True(bob.Find("Requests").gameObject.activeInHierarchy && bob.Find("Mode/Gift").gameObject.activeInHierarchy);

            Restart();
            Assert.Equal(3, UISuperFriendly.QuestStage);
            Assert.Equal(gems + 18, Count(1));
            Assert.False(Shown("GUI/FacebookButton"));
        }

        /// <summary>The sawmill's next queue slot costs 6, which the game sells for a rewarded ad; the ad closes
        /// unrewarded, so no slot is added and nothing is paid; a rewarded view (the test's switch) adds the slot.</summary>
        [Fact]
        public void RewardedAdClosesUnrewardedAndBuysNoSlot() {
            Boot();
            Run("tap 10.5 2.5", "frames 5");
            Assert.Equal("Sawmill", Text("GUI/UIFactory/TaskPanel/Title"));
            Assert.Equal("广告", Text("GUI/UIFactory/TaskPanel/Slots/Slot3/Buy/Price"));
            var sawmill = (EntityBusiness)Player.Current.Entities.GetEntities().Find(e => e.EntityData.id == 601);
            var slots = sawmill.jobs.GetQueueSlots();
            var gems = Count(1);
            Run("click GUI/UIFactory/TaskPanel/Slots/Slot3/Buy", "frames 5");
            Assert.Equal(slots, sawmill.jobs.GetQueueSlots());
            Assert.Equal(gems, Count(1));

            GarleTraSDK.ChannelAds.Common.ChannelAdsClient.TestAdsRewarded = true;
            try {
                Run("click GUI/UIFactory/TaskPanel/Slots/Slot3/Buy", "frames 5");
            } finally {
                GarleTraSDK.ChannelAds.Common.ChannelAdsClient.TestAdsRewarded = false;
            }
            Assert.Equal(slots + 1, sawmill.jobs.GetQueueSlots());
            Assert.Equal(gems, Count(1));
        }

        const string Hall = "Group/Player/Entities/HallOfFame/bubble node/__unnamed/AchievementBubble(Clone)";

        /// <summary>Coins earned count for the treasurer; its first level reached puts a bubble on the hall of fame,
        /// whose tap opens the achievements with the reward to take; taking pays it once and moves to the next level.</summary>
        [Fact]
        public void AchievementReachedIsShownOnTheHallAndItsRewardTakenInTheWindow() {
            Boot();
            Assert.Null(Engine.Find(Hall));
            TakeWoodpileReward();
            var treasurer = Player.Current.Achievements.Achivements[0];
            Assert.Equal(40, treasurer.progress);
            Run("click " + Hall, "wait 1");
            Assert.Equal("0/6", Text("GUI/UIAchievementInterface/DoneCount"));
            Assert.Equal("Treasurer", Text("GUI/UIAchievementInterface/List/Line(Clone)/Title"));
            Assert.Equal("Earn 30 coins", Text("GUI/UIAchievementInterface/List/Line(Clone)/Description"));
            Assert.False(Shown("GUI/UIAchievementInterface/List/Line(Clone)/Progress"));
            var gems = Count(1);
            Run("click GUI/UIAchievementInterface/List/Line(Clone)/TakeButton", "wait 1");
            Assert.False(Shown("GUI/UIAchievementInterface"));
            Assert.Equal(gems + 2, Count(1));
            Assert.Equal(1, treasurer.level);
            Assert.False(treasurer.GetReward());            // the next level (300 coins) is not reached
            Assert.Equal(gems + 2, Count(1));

            // The progress is saved and loaded with the level reached.
            Restart();
            treasurer = Player.Current.Achievements.Achivements[0];
            Assert.Equal((1, 40), (treasurer.level, treasurer.progress));
            Assert.Null(Engine.Find(Hall));                 // nothing waits to be taken
        }
    }
}
