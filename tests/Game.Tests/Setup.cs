using System;
using System.IO;
using System.Reflection;
using Mimenia.SDK;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests {
    /// <summary>Shared setup: a fresh engine on the repository's assets, with its own empty data folder.</summary>
    public static class Setup {
        public static readonly string Assets = FindAssets();

        /// <summary>Restarts the engine with an empty data folder and returns that folder.</summary>
        public static string Engine() {
            // The former test's game ends as the game ends (into its own data folder), so its scripts unhook from the
            // game's static events and do not hear this test's game.
            UnityEngine.Engine.Quit();
            var data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            NewRun(Assets);
            // The walking citizens' and drops' chances fall the same way in every run.
            UnityEngine.Random.InitState(1);
            return data;
        }

        /// <summary>A new start as a new process would make it, on the same data folder: the engine, and what
        /// the game keeps in static memory for the whole run (the profile last saved or read, caches built once
        /// from its one database and presets, the live map objects).</summary>
        public static void NewRun(string assets) {
            // The last run's objects end as at a process's end: their OnDestroy leaves the game's static events.
            foreach (var root in new System.Collections.Generic.List<GameObject>(UnityEngine.Engine.Roots))
                UnityEngine.Object.DestroyImmediate(root);
            UnityEngine.Engine.Start(assets);
            MapObject.objectList.Clear();
            Forget(typeof(MapObject), "routine");
            GameCamera.Block(GameCamera.Restrictions.None);
            // Windows of the last run that were open when it ended stay subscribed to the static drag events.
            UIEventManager.onReciepeDragStart = null;
            UIEventManager.onReciepeDragEnd = null;
            UIEventManager.onAfterReciepeDragEnd = null;
            UIFeedBase.CurrentFeedWindow = null;
            Forget(typeof(Population), "infos");
            Forget(typeof(Population), "incompleteInfo");
            Forget(typeof(EntitiesController), "defaultsSearch");
            Forget(typeof(QuestDatabase), "instance");
            typeof(Language).GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Mimenia.SDK.Tutorial.TutorialBase.Active.Clear();
            ((System.Collections.IDictionary)Static(typeof(Mimenia.SDK.Networking.ServerDataTransfer), "cache")).Clear();
            ((System.Collections.IDictionary)Static(typeof(Player), "param")).Clear();
            ((System.Collections.IDictionary)Static(typeof(PlayerData), "CustomSerializers")).Clear();
            // The collect and click events the last run's scene hooked (ToolsDropper, quests, the footpath's map clicks)
            // and never unhooks.
            Forget(typeof(Mimenia.SDK.Entities.EntityProducer), "OnCollect");
            Forget(typeof(Mimenia.SDK.Entities.EntityCollectable), "OnCollect");
            Forget(typeof(ClickerManager), "OnClicked");
            Forget(typeof(GameCamera), "OnClick");
            // The Tapjoy connection a test made, and the placements the game made on it.
            typeof(TapjoyUnity.Tapjoy).GetField("connected", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            Forget(typeof(Mimenia.SDK.Plugins.TapjoyMimenia), "place");
            Forget(typeof(Mimenia.SDK.Plugins.TapjoyMimenia), "banner");
        }

        static object Static(Type type, string field) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

        static void Forget(Type type, string field) =>
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);

        static string FindAssets() {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
                var assets = Path.Combine(dir.FullName, "Assets", "Resources");
                if (Directory.Exists(assets))
                    return assets;
            }
            throw new DirectoryNotFoundException("Assets/Resources");
        }
    }
}
