/*
 * Runs a persistent singleton that reports events to a banner server and downloads a banner config
 * from the response. Events wait in a static dictionary and go out in one POST, sent at once for
 * clicks and flushes or after a 10-second delay for the rest. A successful reply longer than 5
 * characters is read as a tab-separated config. Each valid row becomes a picture entry in a
 * FileLoader, stale entries are deleted, and loaded pictures join the banner list that raises
 * Updated. The loader's list is saved to PlayerPrefs after each check and restored in Start. A
 * separate countdown, armed in OnEnable, queues a player save once the level condition holds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Config;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouter: MonoBehaviour
    {
        public static BannerRouter instance;

        static string _serverAddress = null;
        /// <summary>
        /// The value is built once from the config URL, platform and bundle identifier, then cached
        /// for the life of the process.
        /// </summary>
        static string serverAddress 
        { 
            get 
            {
                if( string.IsNullOrEmpty( _serverAddress ) )
                {
                    _serverAddress = BannerRouterConfig.serverURL + BundleManager.platform.ToString() + "/" + CurrentBundle.identifier + "/index4.php";
                }
                return _serverAddress;
            }
        }

        FileLoader files;
        LoadedFile config;

        List<LoadedFile> _banners = new List<LoadedFile>();
        /// <summary>
        /// Returns null with no instance. An empty list first triggers a sync from the loader, so
        /// callers may get entries that were downloaded but not yet added.
        /// </summary>
        public static List<LoadedFile> banners
        {
            get
            {
                if( instance == null )
                    return null;

                if( instance._banners == null || instance._banners.Count < 1 )
                {
                    instance.CheckChangesWhenLoaded( true );
                }

                return instance._banners;
            }
        }

        public static System.Action<bool> Updated;

        /// <summary>
        /// Opens the banner link and sends the click right away, carrying the banner's checksum.
        /// </summary>
        public static void click(LoadedFile pFile)
        {
            if (pFile == null)
            {
                Debug.Log("Empty file ");
                return;
            }
            Debug.Log("click to " + pFile.link);
            NativeTools.OpenURL(pFile.link);
            SetEvent(RouterEvent.CLICK, pFile.check);
        }

        bool isFirstLoad = true;

        /// <summary>
        /// float.MaxValue means disarmed. Any value of 10000 or less is a running countdown in
        /// seconds.
        /// </summary>
        static float _timer = float.MaxValue;
        /// <summary>
        /// Arms a 5-minute countdown only when it is disarmed, so repeated calls don't push an
        /// active countdown back.
        /// </summary>
        public static void ResetTimer()
        {
            if(_timer > 10000)
            {
                _timer = 5 * 60;
            }
        }

        void Update()
        {
            _timer -= Time.deltaTime;
            if (_timer < 0)
            {
                // Once the countdown ends, it fires only for a current player at level 4 or
                // higher, then disarms. Otherwise it re-arms for another 5 minutes and checks
                // again.
                if (Player.Current != null && Player.Current.level >= 4 && Player.Active.IsCurrent())
                {
                    ShowBannerQueyed();
                    _timer = float.MaxValue;
                }
                else
                {
                    _timer = float.MaxValue;
                    ResetTimer();
                }
            }
        }

        /// <summary>
        /// Defers by one timeout, then queues a save of the current player behind other GUI work.
        /// </summary>
        public void ShowBannerQueyed()
        {
            this.CallTimeout( ()=>
            {
                GUIManager.Instance.CallInQueue(() =>
                {
                    Player.Current.Save( false, false );
                } );
            }, 0 );
        }

        /// <summary>
        /// Keeps the first instance alive across scenes. Later copies destroy their whole
        /// GameObject, so instance and files always belong to the survivor.
        /// </summary>
        void Awake()
        {

            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
                // Uses "twist", the same key as the PlayerPrefs entry written by Serialize.
                files = new FileLoader("twist", this, serverAddress );
            }
            else
            {
                Destroy(gameObject);
                return;
            }
        }

        void Start()
        {
            // Must run first, because it sets isFirstLoad, which picks FIRST or LOGIN below.
            Deserialize();
            config = files.getFile("config", FileType.SETTINGS);
            if (isFirstLoad)
                SetEvent(RouterEvent.FIRST);
            else
                SetEvent(RouterEvent.LOGIN);
        }

        void OnEnable()
        {
            // Arms the countdown for players below level 5 or when the date has changed.
            if (Player.Current.level < 5 || Player.Current.IsDateChanged || Player.Current.IsDateChangedNow)
            {
                ResetTimer();
            }
        }

        void OnDisable()
        {
            // Sends any queued events at once, since SetEvent also stops the delayed send that
            // would have carried them.
            SetEvent(RouterEvent.NONE);
        }

        /// <summary>
        /// Maps one config row to a picture entry by matching column headers after trimming and
        /// lowercasing them. Unknown columns are ignored. The trimming also removes a trailing
        /// carriage return left by splitting on newlines.
        /// </summary>
        void prepareFiled(string[] columns, string[] data)
        {
            string name = string.Empty;
            string checkSum = string.Empty;
            string link = string.Empty;
            string art = string.Empty;
            string perc = string.Empty;
            string time = string.Empty;
            if (columns != null && data != null && columns.Length == data.Length)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    switch (columns[i].Trim().ToLower())
                    {
                        case "name":
                            name = data[i].Trim();
                            break;
                        case "checksum":
                            checkSum = data[i].Trim();
                            break;
                        case "link":
                            link = data[i].Trim();
                            break;
                        case "art":
                            art = data[i].Trim();
                            break;
                        case "perc":
                            perc = data[i].Trim();
                            break;
                        case "time":
                            time = data[i].Trim();
                            break;
                    }
                }
            }
            else
            {
                // A row whose cell count doesn't match the header is dropped. The error is logged
                // only when some cell has text, so blank lines pass silently.
                if (data != null && data.Length > 0)
                {
                    string message = string.Empty;
                    bool haveFilling = false;
                    foreach (var item in data)
                    {
                        message += item + "|";
                        if (!string.IsNullOrEmpty(item))
                            haveFilling = true;
                    }
                    if (haveFilling)
                        Debug.LogError("error parcing " + message);
                }
                return;
            }

            // name, checksum, link and art are required. perc and time are optional.
            if( !string.IsNullOrEmpty( name ) 
                && !string.IsNullOrEmpty( checkSum ) 
                && !string.IsNullOrEmpty( link ) 
                && !string.IsNullOrEmpty( art ) )
            {
                LoadedFile file = files.getFile(checkSum, FileType.PICTURE);
                // The checksum is the entry's key. When the stored check differs, the entry is
                // cleared and pointed at the art URL, so a changed banner downloads again.
                if (file.check != checkSum)
                {
                    file.Clear();
                    file.url = art;
                }
                file.name = checkSum;
                file.link = link;
                file.check = checkSum;
                file.SetValue(FileParam.TEXT, name);

                if (!string.IsNullOrEmpty(perc))
                    file.SetValue(FileParam.PERCENT, perc);

                if (!string.IsNullOrEmpty(time))
                    file.SetValue(FileParam.IS_LEVELFORTIME, time);

                // Marks the entry as present in this config, so DelNonActual keeps it.
                file.fileActual = true;
            }
        }

        void WhenConfigFileLoaded()
        {
            // Called before parsing, so rows missing from this config stay non-actual and
            // DelNonActual removes them.
            files.Actualize(false);
            var banneList = config.asString.Split('\n');
            string[] columns = null;
            foreach (var ban in banneList)
            {
                var ban_info = ban.Split('\t');
                // The first line is the header that names the columns for every later row.
                if (columns == null)
                {
                    columns = ban_info;
                }
                else
                {
                    prepareFiled(columns, ban_info);
                }
            }
            files.DelNonActual();
            // Downloads run in the background and call back on completion. The direct call below
            // picks up pictures that are already loaded.
            files.UpdateFiles(CheckChangesWhenLoaded);

            CheckChangesWhenLoaded(false);
        }

        /// <summary>
        /// Adds each loaded picture to the banner list once, drops banners no longer in the loader,
        /// and raises Updated only when something was added or dropped; the parameter is not used.
        /// </summary>
        void CheckChangesWhenLoaded(bool isFinished)
        {
            // Removing banners that are gone from the loader also counts as a change.
            bool haveNew = _banners.RemoveAll(b => !files.files.Contains(b)) > 0;
            foreach (LoadedFile f in files.files)
            {
                if (f.type == FileType.PICTURE && f.loaded && !_banners.Contains(f))
                {
                    _banners.Add(f);
                    haveNew = true;
                }
            }
            if (haveNew && Updated != null)
                Updated(true);
            Serialize();
        }

        void Serialize()
        {
            JsonObject json = new JsonObject();
            json["list"] = files.Serialize();
            PlayerPrefs.SetString("twist", JsonUtility.ToJson(json));
        }

        void Deserialize()
        {
            // A missing key counts as a first run, and FIRST is sent instead of LOGIN.
            string allData = PlayerPrefs.HasKey("twist") ? PlayerPrefs.GetString("twist") : string.Empty;
            isFirstLoad = string.IsNullOrEmpty(allData);
            if (!string.IsNullOrEmpty(allData))
            {
                JsonObject json = JsonUtility.FromJson<JsonObject>(allData);
                if (json != null && json.ContainsKey("list"))
                {
                    files.Deserialize(json["list"].ToString());
                }
            }
        }



        /// <summary>
        /// NONE sends pending events at once, and CLICK adds its value and sends at once. Other
        /// events are stored and sent after 10 seconds. Each call cancels the pending delay, so a
        /// burst of events goes out as one request.
        /// </summary>
        public static void SetEvent(RouterEvent pEvent, string pValue="")
        {
            if (instance == null)
                return;

            if(_coroutine != null)
            {
                instance.StopCoroutine( _coroutine );
                _coroutine = null;
            }

            if(pEvent == RouterEvent.NONE )
            {
                if( _events.Count > 0 )
                {
                    makeRequest();
                    _events.Clear();
                }
            }
            else if( pEvent == RouterEvent.CLICK )
            {
                _events.Replace( pEvent, pValue );
                makeRequest();
                _events.Clear();
            }
            else
            {
                _events.Replace( pEvent, pValue );
                _coroutine = instance.StartCoroutine( send(10) );
            }
        }


        /// <summary>
        /// One value per event kind. A later event of the same kind takes the earlier one's place.
        /// </summary>
        static Dictionary<RouterEvent, string> _events = new Dictionary<RouterEvent, string>();

        /// <summary>
        /// Encodes each event as its byte code, "|", its value and "^". Codes 2 and 5 with values
        /// "a" and "" give "2|a^5|^".
        /// </summary>
        static string StringEvents
        {
            get
            {
                string res = string.Empty;
                foreach (var ev in _events)
                {
                    res += ((byte)ev.Key).ToString() + "|" + ev.Value + "^";
                }
                return res;
            }
        }
        static Coroutine _coroutine = null;

        /// <summary>
        /// A one-off request that sends a settings group with its newlines flattened to spaces. The
        /// caller receives the WWW and waits on it.
        /// </summary>
        public static WWW SendRemoteConfigSettings( string pGroup, string pSettings )
        {
            WWWForm form = new WWWForm();
            form.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei", NativeTools.IMEI);
            form.AddField("event", ( (byte)RouterEvent.REMCONF ).ToString( ) );
            form.AddField("grp", pGroup);
            form.AddField("str", pSettings.Replace("\n", " ").Replace("\r", " "));
            form.AddField("lang", Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver", CurrentBundle.version.ToString());
            form.AddField("ins", NativeTools.InstallerId );
            form.AddField("aid", NativeTools.AdvertisingID );
            // The social id is sent only when it is set.
            if (!string.IsNullOrEmpty(SocialManager.id))
                form.AddField("fbid", SocialManager.id);
            WWW www = new WWW(serverAddress, form);
            return www;
        }

        /// <summary>
        /// Starts the POST and returns at once. SetEvent discards the handle and clears the events
        /// without waiting for a reply.
        /// </summary>
        static WWW makeRequest()
        {
            WWWForm form = new WWWForm();
            form.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei", NativeTools.IMEI);
            form.AddField("event", StringEvents);
            form.AddField("lang", Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver", CurrentBundle.version.ToString());
            form.AddField("ins", NativeTools.InstallerId );
            form.AddField("aid", NativeTools.AdvertisingID );
            if (!string.IsNullOrEmpty(SocialManager.id))
                form.AddField("fbid", SocialManager.id);
            WWW www = new WWW(serverAddress, form);
            return www;
        }

        

        static System.Collections.IEnumerator send(float waitTime)
        {
            if (waitTime > 0)
                yield return new WaitForSeconds(waitTime);
            WWW www = makeRequest();
            yield return www;
            while (!www.isDone && string.IsNullOrEmpty(www.error))
            {
                yield return null;
            }

            // Events are cleared only on success, so after an error they stay queued and go out
            // with the next send.
            if (string.IsNullOrEmpty(www.error))
            {
                _events.Clear();
                // Replies of 5 characters or fewer are ignored. Longer ones replace the config
                // text and run the full parse.
                if(!string.IsNullOrEmpty( www.text )  && www.text.Length > 5 )
                {
                    instance.config.check = "config";
                    instance.config.asString = www.text;
                    instance.WhenConfigFileLoaded();
                }
            }
            _coroutine = null;
        }

    }
}
