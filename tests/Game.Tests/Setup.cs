using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests {
    /// <summary>Shared setup: a fresh engine on the repository's assets, with its own empty data folder.</summary>
    public static class Setup {
        public static readonly string Assets = FindAssets();

        /// <summary>Restarts the engine with an empty data folder and returns that folder.</summary>
        public static string Engine() {
            var data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", data);
            ClearGameCaches();
            UnityEngine.Engine.Start(Assets);
            return data;
        }

        /// <summary>One test process runs many games: the game's static caches of its data, which live as long as a
        /// real game's process, are emptied so that each test's game builds them anew from its own data.</summary>
        static void ClearGameCaches() {
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public;
            typeof(Population).GetField("infos", flags).SetValue(null, null);
            typeof(EntitiesController).GetField("defaultsSearch", flags).SetValue(null, null);
            // The profile last read or written, and the values the next save starts from.
            ((System.Collections.IDictionary)typeof(Mimenia.SDK.Networking.ServerDataTransfer).GetField("cache", flags).GetValue(null)).Clear();
            ((System.Collections.IDictionary)typeof(Mimenia.SDK.Player).GetField("param", flags).GetValue(null)).Clear();
        }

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
