using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// Moves profiles between the game and where they are kept: PlayerPrefs (a password-zipped blob
    /// per slot, through zipLoader) and the game server (ServerConfig). A profile read is cached by
    /// name (the local save's name or a friend's id) as key-value strings.
    /// </summary>
    public static class ServerDataTransfer
    {
        private static readonly Dictionary<string, Dictionary<string, string>> cache = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// The id of the last profile got from the server; null when that failed.
        /// </summary>
        public static string lastUID { get; private set; }

        /// <summary>
        /// The player's id on the server.
        /// </summary>
        public static string UIDatServer
        {
            get { return Player.Current.UserId; }
        }

        private static string ProfileUrl
        {
            get { return ServerConfig.uServer + ServerConfig.uProfile; }
        }

        /// <summary>
        /// The form of a request: its mode and its fields (names in lower case).
        /// </summary>
        public static WWWForm makeRequest(ServerModeName _mode, MessageArgs _args)
        {
            var form = new WWWForm();
            form.AddField("mode", _mode.ToString());
            if (_args != null)
            {
                foreach (KeyValuePair<StoreParamName, string> arg in _args)
                {
                    form.AddField(arg.Key.ToString().ToLowerInvariant(), arg.Value ?? string.Empty);
                }
            }
            return form;
        }

        /// <summary>
        /// Reads the profile kept in PlayerPrefs under _key into the cache as _name. False when there
        /// is none; an unreadable one throws.
        /// </summary>
        public static bool getDataFromPref(string _name, string _key)
        {
            var loader = new zipLoader();
            Dictionary<string, string> data = loader.loadFromPref(_name, _key);
            if (!loader.doneNorm)
                return false;
            cache[_name] = new Dictionary<string, string>(data);
            return true;
        }

        /// <summary>
        /// Writes the profile to PlayerPrefs under _key (PlayerPrefs.Save is left to the caller) and
        /// caches it as _name.
        /// </summary>
        public static void SaveDataOnPref(string _name, Dictionary<string, string> _data, string _key)
        {
            new zipLoader().saveToPref(_name, _data, _key);
            cache[_name] = new Dictionary<string, string>(_data);
        }

        /// <summary>
        /// One value of a cached profile, or null.
        /// </summary>
        public static string getCachedString(string _name, string _key)
        {
            Dictionary<string, string> data;
            string value;
            return cache.TryGetValue(_name, out data) && data.TryGetValue(_key, out value) ? value : null;
        }

        /// <summary>
        /// A whole cached profile, or null.
        /// </summary>
        public static Dictionary<string, string> GetCachedString(string _name)
        {
            Dictionary<string, string> data;
            return cache.TryGetValue(_name, out data) ? data : null;
        }

        /// <summary>
        /// Gets a player's profile from the server; on success it is cached (and kept in PlayerPrefs
        /// under the id) and lastUID is the id, else lastUID is null.
        /// </summary>
        public static IEnumerator getDataFromServer(string _uid)
        {
            lastUID = null;
            var loader = new zipLoader();
            yield return loader.Load(ProfileUrl, _uid);
            if (!loader.doneNorm || loader.loaded.Count == 0)
            {
                if (!string.IsNullOrEmpty(loader.errorText))
                    Debug.LogWarning("Profile " + _uid + " not loaded: " + loader.errorText);
                yield break;
            }
            SaveDataOnPref(_uid, loader.loaded, _uid);
            lastUID = _uid;
        }

        /// <summary>
        /// Sends the profile to the server.
        /// </summary>
        public static IEnumerator SaveDataOnServer(string _uid, Dictionary<string, string> _data, MessageArgs _args)
        {
            var loader = new zipLoader();
            yield return loader.save(ProfileUrl, _uid, _data, _args);
            if (!loader.doneNorm)
                Debug.LogWarning("Profile " + _uid + " not sent: " + loader.errorText);
        }
    }
}
