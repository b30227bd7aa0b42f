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
            UnityEngine.Engine.Start(Assets);
            return data;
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
