/*
 * Handles Facebook login and the social data of the current player. It keeps a static `player`
 * record and a static `friends` list, and inserts a bot entry with id "James" at the front
 * whenever it is missing. On each player load it fetches friends from the Graph API, or only adds
 * the bot when logged out; a login first fetches the profile and then the friends. Friend lists
 * from the API or from a save are merged by Facebook id through `Load`, and
 * `Serialize`/`Deserialize` persist them with the player's stored data. `SocialData` entries are
 * also updated from Firebase snapshots and raise a static change event, while profile pictures are
 * downloaded once and cached as PNG files under `basePath`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Facebook.Unity;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Config;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;
using Random = System.Random;

namespace Mimenia.SDK.SocialPlatforms {
    /// <summary>
    /// Component stored with the player; the social state itself lives in static fields, so every
    /// instance shares it.
    /// </summary>
    public class SocialManager : PlayerStored {

        #region Statics
        static SocialManager _instance;
        public const string NameShort = "sm";
        public const string NameFull = "SocialManager";
        /// <summary>
        /// The bot entry; `AddBot` sets it to the existing or newly inserted friend whose id is
        /// "James".
        /// </summary>
        public static SocialData james;
        public static SocialData player;
        /// <summary>
        /// Friends merged by FaceBookID; cleared only in `Deserialize` and filled by `Load` and
        /// `AddBot`.
        /// </summary>
        public static readonly List<SocialData> friends = new List<SocialData>();
        /// <summary>
        /// Folder for cached profile PNGs, set in `Awake`; `SocialData.Parse` and the icon routines
        /// build `basePath/&lt;id&gt;.png` from it, so they need `Awake` to have run first.
        /// </summary>
        public static string basePath;
        /// <summary>
        /// Set on a first player load and reset in `OnFBInitComplete`, so the profile is fetched
        /// there only once.
        /// </summary>
        static bool _FirstLoad = false;
        
        /// <summary>
        /// Prefers the user id of the current access token; with no token it reports "Empty AT" and
        /// falls back to the stored player's FaceBookID, or an empty string when no player record
        /// exists.
        /// </summary>
        public static string id {
            get {
                if (AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.UserId != null)
                    return AccessToken.CurrentAccessToken.UserId;
                else
                    WebGLGateway.SendMsg("Empty AT");
                
                return player != null ? player.FaceBookID : string.Empty;
            }
        }
        
        /// <summary>
        /// Lazily looks up the component on `Player.Current` and caches it; later calls reuse the
        /// cached reference even if the current player changes.
        /// </summary>
        public static SocialManager instance {
            get{
                if (_instance != null)
                    return _instance;
                
                _instance = Player.Current.GetComponent<SocialManager>();
                return _instance;
            }
        }

        public override string GetNameShort() {
            return NameShort;
        }
        public override string GetNameFull() {
            return NameFull;
        }
        #endregion

        /// <summary>
        /// For the current player this is the own record; otherwise it is the friend whose
        /// FaceBookID equals the active player's UserId, or null when none matches.
        /// </summary>
        public static SocialData ActiveFriend {
            get {
                if (Player.Active.IsCurrent()) {
                    return player;
                }
                return friends.Find(f => f.FaceBookID.Equals(Player.Active.UserId));
            }
        }

        public static event Action<bool> OnLogin;

        void Awake() {
            // Backslashes are stripped from the path and surrounding whitespace is trimmed before
            // it is used as a folder.
            basePath = string.Format("{0}/{1}", Application.persistentDataPath, "FBTextures").Replace("\\", string.Empty).Trim();
            Player.OnAfterLoaded += OnAfterLoaded;
        }

        /// <summary>
        /// `Init` and the first-load flag are touched only on a first load, but friends are
        /// refreshed after every load.
        /// </summary>
        void OnAfterLoaded(Player pPlayer, bool pFirstLoad) {
            if (pFirstLoad) {
                _FirstLoad = pFirstLoad;
                Init();
            }

            GetFriends();
        }
        
        public static void Init() {
        }

        /// <summary>
        /// Writes a "friends" array, including the bot entry, and the own record under "pl" only
        /// when one exists; `Deserialize` reads the same keys back.
        /// </summary>
        public override JsonObject Serialize() {
            JsonObject job = new JsonObject();
            var friendList = new JsonArray();
            foreach (var friend in friends) {
                friendList.Add(friend.Serialize());
            }
            job.Add("friends", friendList);
            if (player != null)
                job["pl"] = player.Serialize();
            return job;
        }

        public override void Deserialize([CanBeNull] JsonObject _data) {
            // Saved social data is applied only for the current player, so loading another
            // player's data leaves the shared static lists untouched.
            if (!Player.IsCurrent()) return;
            friends.Clear();
            
            JsonArray _friends = JSONHelper.Get<JsonArray>(_data, "friends");
            if (_friends != null) {
                // `fromSave` true merges the saved friends without raising `OnFriendsLoaded`;
                // `Load` still inserts the bot if the save lacks it.
                Load(_friends, true);
            }
            
            JsonObject pl = JSONHelper.Get<JsonObject>(_data, "pl");
            if (pl != null) {
                player = new SocialData();
                player.Parse(pl);
            }
        }
        
        static void OnFBInitComplete() {
            // Profile info is requested only when already logged in and this follows a first
            // player load; the flag is cleared either way.
            if (facebookLoggedIn && _FirstLoad) {
                GetMyInfo();
            }
            _FirstLoad = false;
            
            string keyHash = (FB.FacebookImpl as Facebook.Unity.Mobile.Android.AndroidFacebook)?.KeyHash;
        }

        #region WEB

        public delegate void EventHandler();

        /// <summary>
        /// Raised by `Load` only for lists coming from the Graph API, with the whole merged
        /// `friends` list.
        /// </summary>
        public static event Action<List<SocialData>> OnFriendsLoaded;

        #endregion
        
        public static void FacebookLogin(InitDelegate callback = null) {
            // The player is saved before the login dialog is shown.
            Player.Current.Save();
            FB.LogInWithReadPermissions(new[] {
                "public_profile", "user_friends"
            }, result => {
                if (result.Error != null) {
                    Debug.LogError(result.Error);
                    // Listeners get false both on an error and when the dialog ends without a
                    // login.
                    OnLogin.Execute(false);
                    return;
                }

                if (FB.IsLoggedIn) {
                    // The caller's callback runs before `OnLogin(true)` is raised and before the
                    // profile request starts.
                    callback?.Invoke();
                    OnFBLogin();
                } else {
                    OnLogin.Execute(false);
                }
            });
        }
        
        static void OnFBLogin() {
            OnLogin.Execute(true);
            GetMyInfo();
        }

        static void GetMyInfo()
        {
            // The profile result fills or creates `player`, saves, pushes gender and birthday to
            // the banner router and statistics when present, and then chains into `GetFriends`.
            FB.API("/me?fields=id,birthday,name,gender", HttpMethod.GET,
                result =>
                {
                    // A failed or empty response is dropped silently: `player` is unchanged and
                    // friends are not refreshed.
                    if (!String.IsNullOrEmpty(result.Error) || String.IsNullOrEmpty(result.RawResult)) return;
                    JsonObject obj = JsonObject.FromJson(result.RawResult);
                    if (player == null) {
                        player = new SocialData();
                    }
                    player.Parse(obj);
                    Player.Current.Save();

                    if (!String.IsNullOrEmpty(player.gender)) {
                        BannerRouter.BannerRouter.SetEvent(RouterEvent.SEX, player.gender);
                        Statistics.SetGender(player.gender);
                    }

                    if (!String.IsNullOrEmpty(player.bdate)) {
                        BannerRouter.BannerRouter.SetEvent(RouterEvent.BDATE, player.bdate);
                        Statistics.SetBDate(player.bdate);
                    }

                    GetFriends();
                });
        }

        static void GetFriends()
        {
            if (facebookLoggedIn) {
                // Requests up to 500 friends in one page; any error logs the user out.
                FB.API("/me/friends?limit=500&fields=installed,id,birthday,name,email,gender", HttpMethod.GET, result => {
                    if (!String.IsNullOrEmpty(result.Error)) {
                        Debug.LogError("FB Friends error: " + result.Error);
                        FacebookLogout();
                        return;
                    }

                    JsonObject obj = JsonObject.FromJson(result.RawResult);
                    if (obj.ContainsKey("data"))
                        Load((JsonArray) obj["data"],false);
                });
            } else {
                // Without a login, the friend list only gains the bot entry.
                AddBot();
            }
        }
        
        /// <summary>
        /// The selection type indexes `FriendFilterTypes`: PLAYERS (1) sends "app_users",
        /// NON_PLAYERS (2) sends "app_non_users", and ALL sends no filter. A `_max` of 0 or less
        /// passes null, so no recipient limit is given; for example, `_max` 5 passes 5.
        /// </summary>
        public static void FriendSelector(string _title, string _message, int _max = -1, FriendSelectionType _selectionType = FriendSelectionType.NON_PLAYERS) {
            int? maxRecipients = _max > 0 ? (int?)_max : null;
            var filters = new List<object>();
            if(_selectionType != FriendSelectionType.ALL)
                filters.Add(FriendFilterTypes[(int)_selectionType]);
            
            FB.AppRequest(message: _message,
                filters: filters.Count > 0 ? filters : null ,
                maxRecipients: maxRecipients,
                data: "{}",
                title: _title
            );
        }

        /// <summary>
        /// Positions must match the `FriendSelectionType` values; entry 0 is never sent because ALL
        /// skips the filter.
        /// </summary>
        static readonly string[] FriendFilterTypes = {
            "None (default)", "app_users", "app_non_users",
        };

        public enum FriendSelectionType {
            ALL = 0,
            PLAYERS = 1,
            NON_PLAYERS = 2,
        }
        
        public static bool facebookLoggedIn => FB.IsLoggedIn;

        /// <summary>
        /// When logged out this only starts a login without a callback, so the request is not sent
        /// afterwards.
        /// </summary>
        public static void AppRequest() {
            if (facebookLoggedIn) {
                Player.Current.Save();
                FB.AppRequest(
                    "Please Help!",
                    null,
                    null,
                    null,
                    null,
                    string.Empty,
                    string.Empty,
                    null
                );

            } else {
                FacebookLogin();
            }
        }
        
        public static void FacebookLogout() {
            FB.LogOut();
        }

        /// <summary>
        /// Does nothing when logged out; otherwise it saves, formats the localized title with the
        /// level, and shares the forum link with the post image, handing the result to
        /// `ShareResultCall`.
        /// </summary>
        public static void FacebookPostLevelUp(int level) {

            if(!FB.IsLoggedIn)
                return;
            
            Player.Current.Save();

            string url = BundleManager.forumLink;
            string title = string.Format(Language.Get("lvl_up_post_title"), level);
            string caption = Language.Get("lvl_up_post");
            string imageUrl = BundleManager.PostImage;
            FB.ShareLink(new Uri(url), title, caption, new Uri(imageUrl), ShareResultCall);
        }

        /// <summary>
        /// On a share error, asks for publish permission and retries with the current level. The
        /// permission is asked only while it is not granted, and the retry runs only once it is.
        /// </summary>
        static FacebookDelegate<IShareResult> ShareResultCall = results => {
            if (!String.IsNullOrEmpty(results.Error) && !HasPublishPermission()) {
                List<string> publishPermissions = new List<string> { "publish_actions" };
                FB.LogInWithPublishPermissions(publishPermissions, result => {
                    if (!String.IsNullOrEmpty(result.RawResult) && HasPublishPermission()) {
                        // The retry goes through `FacebookPostLevelUp` again; because the
                        // permission is now held, a second share error will not prompt again.
                        FacebookPostLevelUp(Player.Current.level);
                    }
                });
            }
        };

        static bool HasPublishPermission() {
            AccessToken token = AccessToken.CurrentAccessToken;
            return token != null && token.Permissions != null && token.Permissions.Contains("publish_actions");
        }

        public static string UnicodeToCharacter(string inStr) {
            string returnString = inStr;
            if (Regex.Match(inStr, @".*\\u.*").Success) {
                Regex regex = new Regex(@"\\[uU]([0-9A-Fa-f]{4})");
                returnString = regex.Replace(returnString,
                    match => ((char) Int32.Parse(match.Value.Substring(2), System.Globalization.NumberStyles.HexNumber)).ToString());
            }

            return returnString;
        }

        /// <summary>
        /// Merges a JSON array of friend objects into `friends`. Items are matched by id, read from
        /// "id", a key written as "\"id", or "uid". Known friends are re-parsed in place and new
        /// ones are appended, so duplicates in the input update one entry.
        /// </summary>
        public static void Load(JsonArray data, bool fromSave) {
            if (data == null)
                return;
            string id;
            SocialData temp;
            
            foreach (JsonObject item in data) {
                if (item == null)
                    continue;

                if (item.ContainsKey("id"))
                    id = item["id"].ToString();
                else if (item.ContainsKey("\"id"))
                    id = item["\"id"].ToString();
                else if (item.ContainsKey("uid"))
                    id = item["uid"].ToString();
                else
                    id = data.ToString();

                // Items whose id resolves to an empty string are skipped.
                if (id == string.Empty) continue;
                temp = friends.Find(sd => sd.FaceBookID.Equals(id));
                if (temp == null) {
                    temp = new SocialData();
                    temp.Parse(item);
                    friends.Add(temp);
                }else {
                    temp.Parse(item);
                }
            }
            // Runs for every non-null array, so the bot is always present afterwards.
            AddBot();
            if (!fromSave) {
                OnFriendsLoaded.Execute(friends);
            }
        }
        
        /// <summary>
        /// Reuses an existing "James" entry, for example one restored from a save; otherwise it
        /// creates the bot with fixed profile values at index 0.
        /// </summary>
        static void AddBot() {

            james = friends.Find(f => f.FaceBookID.Equals("James"));
            if (james == null)
            {
                james = new SocialData();
                james.FaceBookID = "James";
                james.gender = "male";
                james.name = "James Salevan";
                james.level = 25;
                james.photo = string.Empty;
                friends.Insert(0, james);
            }
        }

        /// <summary>
        /// Runs on this component, so it needs an active instance such as `instance`.
        /// </summary>
        public void LoadIcon(SocialData socialData, PhotoEventHandler onLoaded) {
            StartCoroutine(LoadIconRoutine(socialData, onLoaded));
        }
        
        /// <summary>
        /// Uses the cached PNG when present, otherwise downloads it first; the callback fires only
        /// if a file then exists at `socialData.photo`. An empty path, such as the bot's, or a
        /// failed download means it is never called.
        /// </summary>
        IEnumerator LoadIconRoutine(SocialData socialData, PhotoEventHandler onLoaded) {
            
            string path = string.Format("{0}/{1}.png", basePath, socialData.FaceBookID);
            if (File.Exists(path)) {
                socialData.photo = path;
            }
            else {
                yield return StartCoroutine(DownloadPicture(string.Format("https://graph.facebook.com/{0}/picture?access_token={1}", socialData.FaceBookID, AccessToken.CurrentAccessToken == null ? null : AccessToken.CurrentAccessToken.TokenString), socialData));
                
            }
            
            if (File.Exists(socialData.photo)) {
                // The 160x160 size is a placeholder; `LoadImage` replaces the size with that of
                // the PNG data.
                Texture2D tex = new Texture2D(160, 160);
                tex.LoadImage(File.ReadAllBytes(socialData.photo));

                onLoaded?.Invoke(tex);
            }
        }
        
        /// <summary>
        /// Waits briefly, fetches the picture with `WWW`, and on success writes it as PNG to
        /// `basePath/&lt;id&gt;.png` and points `sd.photo` at it. Write errors are only logged,
        /// which leaves `photo` unchanged.
        /// </summary>
        static IEnumerator DownloadPicture(string url, SocialData sd) {
            yield return new WaitForSeconds(0.1f);
            WWW picture = new WWW(url);
    
            yield return picture;
            if (picture != null && string.IsNullOrEmpty(picture.error) && picture.texture != null) {
                try {
                    string path = string.Format("{0}/{1}.png", basePath, sd.FaceBookID);
                    if (!Directory.Exists(basePath))
                        Directory.CreateDirectory(basePath);
                    
                    Texture2D tex = picture.texture;

                    File.WriteAllBytes(path, tex.EncodeToPNG());
                    sd.photo = path;
                }
                catch (Exception ex) {

                    Debug.Log(ex.Message);
                }
            }

            yield return new WaitForSeconds(0.1f);
        }

        public delegate void PhotoEventHandler(Texture2D photo);

        /// <summary>
        /// One person in the social graph: the own player, a friend, or the bot. Gift and like
        /// state is updated from Firebase snapshots and reported through `OnGlobalFriendUpdated`.
        /// </summary>
        public class SocialData {

            public string FaceBookID;
            public string FireBaseID;
            public string name;
            public string photo;
            public int level;
            public string gender;
            public string bdate;

            /// <summary>
            /// Count of gifts in the Request state; it is recomputed only when a "gifts" snapshot
            /// is applied.
            /// </summary>
            int _reqCount = 0;
            
            readonly List<FriendGift> gifts = new List<FriendGift>();
            public List<string> likes = new List<string>();

            public int reqCount {
                get {
                    return _reqCount;
                }
                set {
                    _reqCount = value;
                }
            }

            public bool isBot {
                get {
                    return "James".Equals(this.FaceBookID);
                }
            }

            public enum SaveStatus {
                Unknown = 0,
                WaitingForResponse = 1,
                Unavailable = 2,
                Available = 3
            }

            /// <summary>
            /// No `Equals` override is shown, so this compares against the static `player` by
            /// reference.
            /// </summary>
            public bool CurrentPlayer => this.Equals(player);
            public SaveStatus Status {
                get {
                    // Any level above 1 counts as a known save; level 0 or 1 reports Unknown.
                    if (this.level > 1) {
                        return SaveStatus.Available;
                    }
                    else {
                        return SaveStatus.Unknown;
                    }
                }
            }
            /// <summary>
            /// Updates only fields whose keys are present, so a partial object keeps earlier
            /// values; the id stays unchanged when neither id key exists.
            /// </summary>
            public void Parse(JsonObject data) {
                if (data.ContainsKey("id")) this.FaceBookID = data["id"].ToString();
                else if (data.ContainsKey("\"id")) this.FaceBookID = data["\"id"].ToString();

                if (data.ContainsKey("name") || data.ContainsKey("first_name")) {
                    if (data.ContainsKey("name"))
                        this.name = data["name"].ToString().Trim();
                    else 
                        this.name = data["first_name"].ToString().Trim();

                    if (this.name.Contains("u0")) {
                        this.name = this.name.Replace("\\", string.Empty);
                        this.name = this.name.Replace(" ", "u0020");
                        this.name = this.name.Replace("u0", "\\u0");
                        this.name = UnicodeToCharacter(this.name);
                    }
                }

                if (data.ContainsKey("level") && data["level"] != null) {
                    this.level = int.Parse(data["level"].ToString());
                }
                
                if (data.ContainsKey("birthday")) {
                    this.bdate = data["birthday"].ToString();
                }
                
                if (data.ContainsKey("gender")) {
                    this.gender = data["gender"].ToString();
                }
                if (data.ContainsKey("bid"))
                    this.FireBaseID = data["bid"].ToString();

                // Links an already cached picture, if one exists for this id.
                string path = string.Format("{0}/{1}.png", basePath, this.FaceBookID);
                
                if(File.Exists(path))
                    photo = path;
            }
            
            /// <summary>
            /// Always writes "id" and "name"; "bid", gender and birthday are written only when
            /// non-empty, and level only when above 0. The keys match those read by `Parse`.
            /// </summary>
            public JsonObject Serialize() {
                var job = new JsonObject();
                job.Add("id", this.FaceBookID);
                
                if(!string.IsNullOrEmpty(FireBaseID))
                    job.Add("bid", this.FireBaseID);
                job.Add("name", this.name);

                if (!String.IsNullOrEmpty(gender))
                    job.Add("gender", this.gender);
                if (!String.IsNullOrEmpty(bdate))
                    job.Add("birthday", this.bdate);
                if(this.level > 0)
                    job.Add("level", this.level);
                
                return job;
            }
            void OnUpdate(string pKeyName, ChangeState pState) {
                OnGlobalFriendUpdated.Execute(this, pKeyName, pState);
            }
            
            public static event Action<SocialData, string, ChangeState> OnGlobalFriendUpdated;

            /// <summary>
            /// The event is raised even when the like was already present.
            /// </summary>
            public void AddLike(string pKey) {
                if(!likes.Contains(pKey))
                    likes.Add(pKey);
                OnGlobalFriendUpdated.Execute(this, "likes", ChangeState.Change);
            }

            /// <summary>
            /// Each Firebase child handler forwards the snapshot with its change kind when one is
            /// present and the event carries no database error.
            /// </summary>
            public void FriendAdded(object sender, Firebase.Database.ChildChangedEventArgs args) {
                Firebase.Database.DataSnapshot snapshot = null;

                if (args != null && args.Snapshot != null)
                    snapshot = args.Snapshot;

                if (snapshot != null && args.DatabaseError == null) {
                    UpdateData(sender, snapshot, ChangeState.Add);   
                }
            }

            public void FriendRemoved(object sender, Firebase.Database.ChildChangedEventArgs args) {

                Firebase.Database.DataSnapshot snapshot = null;
                
                if (args != null && args.Snapshot != null)
                    snapshot = args.Snapshot;

                if (snapshot != null && args.DatabaseError == null) {
                    UpdateData(sender, snapshot, ChangeState.Remove);   
                }
            }
            public void FriendChanges(object sender, Firebase.Database.ChildChangedEventArgs args) {

                Firebase.Database.DataSnapshot snapshot = null;
                
                if (args != null && args.Snapshot != null)
                    snapshot = args.Snapshot;

                if (snapshot != null && args.DatabaseError == null) {
                    UpdateData(sender, snapshot, ChangeState.Change);   
                }
            }
            /// <summary>
            /// Snapshots from a one-time read are applied as Loaded, with no sender.
            /// </summary>
            public void FriendLoaded(Firebase.Database.DataSnapshot pSnapshot) {

                if(pSnapshot != null)
                    UpdateData(null, pSnapshot, ChangeState.Loaded);
            }
            void UpdateData(object sender, Firebase.Database.DataSnapshot pSnapshot, ChangeState pChangeState) {

                // A snapshot keyed by this friend's id is a whole-friend node, so each child is
                // handled on its own.
                if (FaceBookID.Equals(pSnapshot.Key)) {
                    foreach (Firebase.Database.DataSnapshot dataSnapshot in pSnapshot.Children) {
                        if(dataSnapshot != null)
                            UpdateData(null, dataSnapshot, pChangeState);
                    }
                } else {
                    // Unlisted keys are ignored without raising an event.
                    switch (pSnapshot.Key) {
                        //@ Update LEVEL
                        case "level":
                            
                            // A value that does not parse sets `level` to 0, since `TryParse`
                            // writes its out value on failure.
                            int.TryParse(pSnapshot.Value.ToString(), out this.level);
                            OnUpdate(pSnapshot.Key, pChangeState);
                            break;
                        //@ Update Gift Data
                        case "gifts":
                            foreach (Firebase.Database.DataSnapshot child in pSnapshot.Children) {
                                // Gifts are created on Add, Change and Loaded; a Remove for an
                                // unknown gift is skipped.
                                FriendGift gift = FindGift(child.Key, pChangeState != ChangeState.Remove);
                                if(gift == null) continue;
                                if (pChangeState == ChangeState.Remove) {
                                    gifts.Remove(gift);
                                } else {
                                    gift.Update(child);
                                }
                            }
                            // For example, three gifts of which two are in Request give `reqCount`
                            // 2.
                            reqCount = 0;
                            foreach (FriendGift friendGift in gifts) {
                                if (friendGift.State == RequestState.Request) {
                                    reqCount += 1;
                                }
                            }
                            
                            OnUpdate(pSnapshot.Key, pChangeState);
                            break;
                        
                        case "bid":
                        case "id":
                        case "icon":
                        case "name":
                        case "gender":
                        case "tokens":
                            break;
                        
                        case "likes":
                            // Likes are only ever added here, even for a Remove change.
                            foreach (Firebase.Database.DataSnapshot child in pSnapshot.Children) {
                                string like = child.Key;
                                if(!likes.Contains(like))
                                    likes.Add(like);
                            }
                            OnUpdate(pSnapshot.Key, pChangeState);
                            
                            break;
                    }
                }
            }
            
            /// <summary>
            /// With `pCreate` false a missing key returns null; with true a new gift with only its
            /// id is appended and returned.
            /// </summary>
            public FriendGift FindGift(string pKey, bool pCreate = false) {
                FriendGift friendGift = gifts.Find(f => f.Id.Equals(pKey));
                if (friendGift == null && pCreate) {
                    friendGift = new FriendGift();
                    friendGift.Id = pKey;
                    gifts.Add(friendGift);
                }

                return friendGift;
            }

            public FriendGift FindGift(Predicate<FriendGift> _condition) {
                return gifts.Find(_condition);
            }

            public List<FriendGift> FindGifts(Predicate<FriendGift> _condition) {
                return gifts.FindAll(_condition);
            }
            
            public void RemoveGift(string pKey) {
                var gift = gifts.Find(f => f.Id.Equals(pKey));
                if (gift != null) {
                    gifts.Remove(gift);
                    OnUpdate("gifts", ChangeState.Remove);
                }
            }

            /// <summary>
            /// No event is raised, and `reqCount` keeps its old value until the next "gifts"
            /// update.
            /// </summary>
            public void ClearGiftList() {
                gifts.Clear();
            }

            /// <summary>
            /// Marks every requested gift as Sent and raises one "gifts" event if any changed;
            /// `reqCount` is not recomputed here.
            /// </summary>
            public void RecieveGifts() {
                bool changed = false;
                foreach (FriendGift giftData in gifts) {
                    if (giftData.State == RequestState.Request) {
                        giftData.State = RequestState.Sent;
                        changed = true;
                    }
                }

                if (changed) {
                    OnUpdate("gifts", ChangeState.Loaded);
                }
            }

            /// <summary>
            /// Raises the change event with a null friend, so listeners must accept a null sender.
            /// </summary>
            public static void ForceRefreshGifts() {
                OnGlobalFriendUpdated.Execute( null, "gifts", ChangeState.Loaded);
            }
        }
    }
}
