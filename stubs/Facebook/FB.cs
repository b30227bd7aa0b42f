// Stand-in for the Facebook SDK for Unity (Facebook.Unity), offline. The local user is the one that the settings
// file <Application.persistentDataPath>/facebook.json names (the data folder, env GAME_DATA_DIR):
//   {"id": "100", "name": "Ann Local", "friends": [{"id": "101", "name": "Bob Local"}]}
// There is none by default: without that file (or without an "id" in it) a login answers as one the user cancelled.
// A login reads the file and succeeds as that user; the Graph requests the game makes answer from what it read:
// "/me" gives {"id","name"}, "/me/friends" gives {"data":[{"id","name"},...]}; any other path answers an error.
// Sharing and app requests reach no one: they answer as cancelled. Publish permissions are never granted.
// Answers come at once, inside the call.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Facebook.Unity {
    public delegate void InitDelegate();

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod {
        GET,
    }

    public static class FB {
        const string SettingsFile = "facebook.json";

        static JObject user;

        public static bool IsLoggedIn {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>The platform's SDK implementation; this host has none.</summary>
        public static IFacebook FacebookImpl {
            get { return null; }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            user = ReadLocalUser();
            if (user == null) {
                AccessToken.CurrentAccessToken = null;
                Answer(callback, null, "{\"cancelled\":true}");
                return;
            }
            var id = (string)user["id"];
            AccessToken.CurrentAccessToken = new AccessToken(id, "local-" + id, permissions ?? new List<string>());
            var raw = new JObject { ["user_id"] = id, ["access_token"] = AccessToken.CurrentAccessToken.TokenString };
            Answer(callback, null, raw.ToString(Newtonsoft.Json.Formatting.None));
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null) {
            Answer(callback, "publish permissions are not granted offline", "");
        }

        public static void LogOut() {
            AccessToken.CurrentAccessToken = null;
            user = null;
        }

        /// <summary>A Graph API request: "/me" and "/me/friends" (any query string is ignored) of the logged-in user.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null) {
            if (!IsLoggedIn || user == null) {
                Answer(callback, "not logged in", "");
                return;
            }
            var path = query.Split('?')[0].Trim('/');
            switch (path) {
                case "me":
                    Answer(callback, null, new JObject { ["id"] = user["id"], ["name"] = user["name"] }.ToString(Newtonsoft.Json.Formatting.None));
                    break;
                case "me/friends":
                    var data = new JArray();
                    var friends = user["friends"] as JArray;
                    if (friends != null) {
                        foreach (var friend in friends)
                            data.Add(new JObject { ["id"] = friend["id"], ["name"] = friend["name"] });
                    }
                    Answer(callback, null, new JObject { ["data"] = data }.ToString(Newtonsoft.Json.Formatting.None));
                    break;
                default:
                    Answer(callback, "unsupported Graph request offline: " + query, "");
                    break;
            }
        }

        /// <summary>Invites friends to the game; offline it reaches no one, so it answers as cancelled.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "",
            FacebookDelegate<IAppRequestResult> callback = null) {
            Answer(callback, null, "{\"cancelled\":true}");
        }

        /// <summary>Shares a link on the user's feed; offline it reaches no one, so it answers as cancelled.</summary>
        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "",
            Uri photoURL = null, FacebookDelegate<IShareResult> callback = null) {
            Answer(callback, null, "{\"cancelled\":true}");
        }

        /// <summary>The local user from the settings file, or null when there is none.</summary>
        static JObject ReadLocalUser() {
            var path = Path.Combine(Application.persistentDataPath, SettingsFile);
            if (!File.Exists(path)) {
                Debug.Log("Facebook: no local user (" + path + " not found); login cancelled");
                return null;
            }
            var settings = JObject.Parse(File.ReadAllText(path));
            if (string.IsNullOrEmpty((string)settings["id"])) {
                Debug.Log("Facebook: " + path + " names no user id; login cancelled");
                return null;
            }
            return settings;
        }

        static void Answer<T>(FacebookDelegate<T> callback, string error, string rawResult) where T : IResult {
            if (callback != null)
                callback((T)(IResult)new Result(error, rawResult));
        }

        class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult {
            public Result(string error, string rawResult) {
                Error = error;
                RawResult = rawResult;
            }

            public string Error { get; private set; }
            public string RawResult { get; private set; }
        }
    }
}
