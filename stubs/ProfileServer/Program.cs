// Stand-in for the game's profile server (ServerConfig: uServer + uProfile, "profile.php"), a small local HTTP
// program. It answers the two modes that the game posts (zipLoader):
//   SAVE (fields player_id, file): keeps the posted file (the profile's zip) under that id in its folder; answers "+".
//   LOAD_STATE (field data, an id): answers the file kept for that id, or "-" when it holds none.
// Any other request is refused (400). It listens on the address that the game's setting names (env GAME_SERVER,
// default http://127.0.0.1:8642/) and keeps the profiles in the folder given as its argument (default
// ~/.local/share/game-server).
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;

namespace ProfileServer {
    public static class Program {
        public static void Main(string[] args) {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-server");
            Start(args.Length > 0 ? args[0] : folder, Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8642/").WaitForShutdown();
        }

        /// <summary>Starts the server at url (port 0: a free one, read back from Urls) keeping profiles in folder.</summary>
        public static WebApplication Start(string folder, string url) {
            Directory.CreateDirectory(folder);
            var app = WebApplication.CreateSlimBuilder().Build();
            app.Urls.Add(url.TrimEnd('/'));
            app.MapPost("/profile.php", async context => {
                var form = await context.Request.ReadFormAsync();
                switch ((string)form["mode"]) {
                    case "SAVE":
                        using (var file = File.Create(Path.Combine(folder, (string)form["player_id"])))
                            await form.Files["file"].CopyToAsync(file);
                        await context.Response.WriteAsync("+");
                        break;
                    case "LOAD_STATE":
                        var path = Path.Combine(folder, (string)form["data"]);
                        if (File.Exists(path))
                            await context.Response.SendFileAsync(Path.GetFullPath(path));
                        else
                            await context.Response.WriteAsync("-");
                        break;
                    default:
                        context.Response.StatusCode = 400;
                        break;
                }
            });
            app.Start();
            return app;
        }
    }
}
