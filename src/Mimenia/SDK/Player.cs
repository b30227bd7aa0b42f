/*
 * Keeps one player's profile: level, session count, save times, the list of new buildings and a
 * set of PlayerStored components, each on its own child object. Loading runs as a coroutine. It
 * reads cached data from local PlayerPrefs slots or from the server, restores the plain values and
 * deserializes every component, then raises the load and version events in a fixed order. Saving
 * serializes every component into the shared static param dictionary, adds the plain values and
 * writes the result to slot data_0. The CanSave event lets listeners veto a save. The current
 * player also autosaves every 180 seconds and on pause or quit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Quests;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK {
	[ExecuteInEditMode]
	public class Player : MonoBehaviour {
		/// <summary>
		/// Each subscriber receives the running verdict by reference and may clear it; Save skips
		/// writing if any subscriber leaves it false.
		/// </summary>
		public delegate void CanSaveDelegate(ref bool _canSave);
		public class CloudInfo {
			public int Level;
			public DateTime SaveTime;
		}
		
		private const float AutosaveInterval = 180f;
		private static Player _active;
		private static readonly List<Type> SerializersForced;
		private static readonly List<Type> Serializers;

		/// <summary>
		/// Serializers holds every PlayerStored subtype ScriptInfo reports. SerializersForced keeps
		/// only the ones that are not PlayerStoredOptional, and CheckComponents adds those to every
		/// player. The loop runs backwards so RemoveAt does not skip the entry that shifts into the
		/// freed index.
		/// </summary>
		static Player() {
			param = new Dictionary<string, string>();
			Serializers = ScriptInfo.Get(typeof(PlayerStored), false).Subtypes;
			SerializersForced = new List<Type>(Player.Serializers);
			for (int i = SerializersForced.Count - 1; i >= 0; i--) {
				if (typeof(PlayerStoredOptional).IsAssignableFrom(SerializersForced[i])) {
					SerializersForced.RemoveAt(i);
				}
			}
			Player.CanSave += Player.OnCanSave;
			OnLoaded += OnLoad;
		}
		public static event CanSaveDelegate CanSave;

		public static event Action<Player, bool> OnBeforeLoad;
		public static event Action<Player, bool> OnLoaded;

		public static event Action<Player, bool> OnAfterLoaded;
		public static event Action<Player, GameVersion> OnVersionChanged;
		public static event Action<Player> OnSaved;
		public static event Action<Player> OnLevelUp;
		public static event Action<Player> OnLevelUpAnimation;

		public static Player Current { get; private set; }
		public static Player Active {
			get { return _active; }
			// OnActiveChanged is raised only when the value really changes, so setting the same
			// player twice notifies once.
			set {
				if (_active == value) {
					return;
				}
				_active = value;
				Action<Player> handler = OnActiveChanged;
				if (handler != null) {
					handler(_active);
				}
			}
		}
		public static event Action<Player> OnActiveChanged;

		[HideInInspector][NotNull]public Transform Transform;
		[HideInInspector][NotNull]public EntitiesController Entities;
		[HideInInspector][NotNull]public PlayerItems Items;
		[HideInInspector][NotNull]public global::Mimenia.SDK.Quests.Tasks Tasks;
		[HideInInspector][NotNull]public Mimenia.SDK.Quests.AchievementManager Achievements;
		[HideInInspector][NotNull]public Population Population;
		[HideInInspector][NotNull]public ClickerSavedata Clickers;
		[HideInInspector][NotNull]public CBQuestManager Quests;

		private string userID;
		private string _IMEI;

		public bool Loaded { get; private set; }
		public static GameVersion VersionCurrent {
			get { return GameVersion.Current; }
		}
		public GameVersion VersionLoaded { get; private set; }
		public bool IsVersionChanged {
			get { return Player.VersionCurrent > this.VersionLoaded; }
		}

		private const int DateChangeHour = 5;
		[NonSerialized] public bool IsDateChanged;
		[NonSerialized] public bool IsDaily;
		public DateTime LastSave;
		public DateTime LastSaveUpdated;
		public bool IsDateChangedNow { get { return IsTimeReachedNow(DateChangeHour); } }
		/// <summary>
		/// Tells whether the next given hour mark after LastSaveUpdated has passed. Example with
		/// hour 5: a save at 10:00 sets the mark at 05:00 that day with no extra day, so the
		/// duration reaches 1 at 05:00 the next day. A save at 03:00 adds one day, so the result
		/// turns true already at 05:00 the same day. The DateTime constructor throws for an hour
		/// outside 0–23, and the catch then returns true.
		/// </summary>
		public bool IsTimeReachedNow(int hour) {
			try {
				var datePresent = DateTime.Now;
				var dateHour = new DateTime(LastSaveUpdated.Year, LastSaveUpdated.Month, LastSaveUpdated.Day, hour, 0, 0);
				var duration = datePresent - dateHour + new TimeSpan(LastSaveUpdated.Hour < hour ? 1 : 0, 0, 0, 0);
				float difA = (float)duration.TotalDays;
				return difA >= 1;
			}
			catch (Exception e) {
				Debug.LogError("IsTimeReachedNow Error! " + e);
				return true;
			}
		}
		/// <summary>
		/// Same rule as IsTimeReachedNow, but measured from LastSave, the time stored in the loaded
		/// profile, rather than from the last save in this session.
		/// </summary>
		public bool IsTimeReachedOffline(int hour) {
			try {
				var dateSaved = LastSave;
				var dateHour = new DateTime(dateSaved.Year, dateSaved.Month, dateSaved.Day, hour, 0, 0);
				var duration = DateTime.Now - dateHour + new TimeSpan(dateSaved.Hour < hour ? 1 : 0, 0, 0, 0);
				float difA = (float)duration.TotalDays;
				return difA >= 1;
			}
			catch (Exception e) {
				Debug.LogError("IsTimeReachedOffline Error! " + e);
				return true;
			}
		}

		public bool IsNewProfile { get; private set; }

		[HideInEditor][SerializeField]private int _level = 1;
		[HideInPlay][Tooltip("Для дебага. Начальный уровень игрока")]public int LevelDefault = 1;
		[Tooltip("Уровень, с которого доступны ФБ и друзья")][SerializeField]private int fbLevel = 5;
		[Id(typeof(EntityDatabase))]
		[SerializeField]private List<int> NewBuildingList = new List<int>();

		/// <summary>
		/// Only an increase raises OnLevelUp. The -= before += keeps WaitForLvlUp subscribed once,
		/// even after several level-ups before the slider animation ends.
		/// </summary>
		public int level {
			get {
				return _level;
			}
			set {
				if (value > _level) {
					_level = value;
					GUI.UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
					GUI.UIItemCountSlider.OnAnimationEnd += WaitForLvlUp;
					Action<Player> handler = OnLevelUp;
					if (handler != null) {
						handler(this);
					}
				} else {
					_level = value;
				}
			}
		}

		/// <summary>
		/// How far the town has grown: the areas unlocked beyond those open from the start.
		/// </summary>
		public int Age {
			get {
				AreaManager areas = AreaManager.instance;
				if (areas == null || areas.AreasUnlocked == null)
					return 0;
				// Clamped at zero so a count below UnlockedByDefaultCount never gives a negative
				// age.
				return Mathf.Max(0, areas.AreasUnlocked.Count - areas.UnlockedByDefaultCount);
			}
		}

		public static int FBLevel {
			get { return Current.fbLevel; }
		}
		public static bool FBAvailible {
			// Compares against the Current player, not the instance, so these statics need Current
			// to be set by Awake first.
			get { return Current.fbLevel <= Current.level; }
		}


		public static event Action NewBuildingListUpdate;

		/// <summary>
		/// Runs on PlayerExperience.LevelUpEvent for the current player. It adds the ids of
		/// entities whose capacity grew or that became available at the current level, with no
		/// duplicates, then notifies listeners.
		/// </summary>
		private void UpdateNewsList() {
			var news = EntityDatabase.GetNews(level);
			foreach (EntityDatabase.NewsReport.EntityCapacity entityCapacity in news.IncreasedCapacity) {
				if (!NewBuildingList.Contains(entityCapacity.Entity.id)) {
					NewBuildingList.Add(entityCapacity.Entity.id);
				}
			}
			foreach (var newEntity in news.NewEntities) {
				if (!NewBuildingList.Contains(newEntity.id)) {
					NewBuildingList.Add(newEntity.id);
				}
			}
			var handler = Player.NewBuildingListUpdate;
			if (handler != null) handler();
		}

		public void RemoveFromNews(List<int> shown) {
			NewBuildingList.RemoveAll(i => shown.Contains(i));
			var handler = Player.NewBuildingListUpdate;
			if (handler != null) handler();
		}

		/// <summary>
		/// Counts each entry of tabContent that is marked new, so an id listed twice in tabContent
		/// counts twice.
		/// </summary>
		public int NewsInList(List<int> tabContent) {
			int counterNews = 0;
			foreach (var id in tabContent) {
				if (NewBuildingList.Contains(id)) {
					counterNews++;
				}
			}
			return counterNews;
		}

		public bool IsNewBuilding(int id) {
			return NewBuildingList.Contains(id);
		}

        public string UserId {
			// Order of fallback: the id passed to Load, then a non-empty social id, then the
			// device IMEI.
			get {
				if (userID != null) { return userID; }
				if (!string.IsNullOrEmpty(SocialManager.id)) {
					return SocialManager.id;
				}
				return IMEI;
			}
		}

		public string IMEI {
			get {
				// Cached after the first read from NativeTools. doLoad overwrites the cache with
				// the "imei" value from the save, or clears it when the save has none.
				if (_IMEI != null) {
					return _IMEI;
				}
				_IMEI = NativeTools.IMEI;
				return _IMEI;
			}
		}

		public int sessionNumber { get; private set; }

		public bool IsCurrent() {
			return object.ReferenceEquals(this, Current);
		}
		private static Coroutine saveTimeout;

		/// <summary>
		/// Subscribed to OnLoaded by the static constructor. It cancels any pending save timeout,
		/// so a fresh load is not blocked by a window opened earlier.
		/// </summary>
		private static void OnLoad(Player _player, bool _b) {
			if (saveTimeout != null) {
				Current.StopCoroutine(saveTimeout);
				saveTimeout = null;
			}
		}

		/// <summary>
		/// Opens a 0.1 second window in which OnCanSave refuses saves. The callback clears the
		/// field when the window ends.
		/// </summary>
		private static void OnSave(Player _player) {
			saveTimeout = Current.CallTimeout(() => { saveTimeout = null; }, 0.1f);
		}

		private static void OnCanSave(ref bool _canSave) {
			_canSave = _canSave && saveTimeout == null;
		}


		/// <summary>
		/// Waits for the experience item's slider animation to end before raising
		/// OnLevelUpAnimation. Animations of other items are ignored and keep the subscription.
		/// </summary>
		void WaitForLvlUp(Items.Item _item) {
			if (_item.id == Current.Items.Experience.id) {
				OnLevelUpAnimation.Execute(this);
				GUI.UIItemCountSlider.OnAnimationEnd -= WaitForLvlUp;
			}
		}
		#region Components

		private readonly List<PlayerStored> Components = new List<PlayerStored>();
		private readonly Dictionary<string, Transform> folders = new Dictionary<string, Transform>();
		private static Transform Group;
		public GameObject PlayerPrefab;
		private long pauseTime;

		/// <summary>
		/// Drops components whose type is no longer a known serializer; i-- compensates for
		/// RemoveComponent shrinking the list. It then makes sure every non-optional serializer
		/// exists. AddComponent reuses existing ones, so repeated calls do not duplicate them.
		/// </summary>
		private void CheckComponents() {
			for (var i = 0; i < Components.Count; i++) {
				var _e = Components[i];
				var _t = _e.GetType();
				if (!Serializers.Contains(_t)) {
					RemoveComponent(_t);
					i--;
				}
			}
			foreach (var _type in SerializersForced) {
				AddComponent(_type);
			}
		}

		public T GetComponent<T>() {
			// Returns the first stored component assignable to T, passed through Cast with
			// default(T) as the fallback.
			return Components.Find(_t => _t is T).Cast(default(T));
		}

		public PlayerStored GetComponent(Type _type) {
			return Components.Find(_t => _t.GetType() == _type);
		}

		private TComponent AddComponent<TComponent>() where TComponent : PlayerStored {
			return (TComponent) AddComponent(typeof(TComponent));
		}

		private PlayerStored AddComponent(Type _type) {
			if (_type == null || _type.IsAbstract)
				return null;
			// The folder is named by the type's static NameFull field, so each serializer type
			// lives on its own child object.
			var _folder = GetFolder(_type.GetStaticFieldValue<string>("NameFull"));
			// Reuses a component already on the folder, which keeps calls from Awake and
			// OnValidate idempotent.
			var component = (PlayerStored) (_folder.gameObject.GetComponent(_type) ?? _folder.gameObject.AddComponent(_type));
			if (component == null)
				return null;
			component.Player = this;
			if (!Components.Contains(component)) {
				Components.Add(component);
			}
			return component;
		}

		private void RemoveComponent(Type _type) {
			var component = GetComponent(_type);
			Components.Remove(component);
			// Removes the folder named by the type's Name, unlike AddComponent, which uses
			// NameFull.
			RemoveFolder(_type.Name);
		}

		/// <summary>
		/// Clones the current player's prefab when there is one, otherwise builds a bare player.
		/// Awake runs while the component is added, so Transform is already set when it is
		/// reparented under Group.
		/// </summary>
		public static Player Create() {
			Player player;
			if (Current == null || Current.PlayerPrefab == null) {
				player = new GameObject().AddComponent<Player>();
			}
			else {
				player = Instantiate(Current.PlayerPrefab).GetComponent<Player>();
			}
			player.Transform.SetParent(Group);
			return player;
		}
		#endregion

		/// <summary>
		/// The first player to wake becomes Current and Active, and its parent becomes the shared
		/// Group. Only the current player starts autosave, loads the local profile (falling back to
		/// defaults) and tracks level-up news.
		/// </summary>
		private void Awake() {
			if (Current == null) {
				Current = this;
			}
			if (_active == null) {
				_active = this;
			}
			Transform = gameObject.transform;
			if (Group == null) {
				Group = Transform.parent;
			}
			OnValidate();
			gameObject.transform.SetParent(Group, false);
			if (IsCurrent()) {
				AutosaveBegin();
				Load(null, true);
				PlayerExperience.LevelUpEvent += UpdateNewsList;
			}
		}

		/// <summary>
		/// Called from Awake and, because of ExecuteInEditMode, by the editor too. It ensures every
		/// required component exists and refreshes the typed shortcut fields.
		/// </summary>
		private void OnValidate() {
			Transform = gameObject.transform;
			CheckComponents();
			Entities = AddComponent<EntitiesController>();
			Items = AddComponent<PlayerItems>();
			Achievements = AddComponent<Mimenia.SDK.Quests.AchievementManager>();
			Clickers = AddComponent<ClickerSavedata>();
			Quests = AddComponent<CBQuestManager>();
			Population = AddComponent<Population>();
			Tasks = AddComponent<global::Mimenia.SDK.Quests.Tasks>();
		}

		/// <summary>
		/// Activation hooks run before the enabled flag flips on each component.
		/// </summary>
		public void SetEnabled(bool _isEnabled) {
			foreach (var _e in Components) {
				if (_isEnabled) {
					_e.OnActivated();
				}
				else {
					_e.OnDeactivated();
				}
				_e.enabled = _isEnabled;
			}
		}

		public Transform GetFolder(string _name) {
			Transform folder;
			// Cached by name. An existing child with that name is adopted before a new one is
			// created, so folders survive reloads without duplicates.
			if (!folders.TryGetValue(_name, out folder)) {
				folder = Transform.Find(_name);
				if (folder == null) {
					folder = new GameObject(_name).transform;
				}
				folder.SetParent(Transform, false);
				folders.Add(_name, folder);
			}
			return folder;
		}

		private void RemoveFolder(string _name) {
			var folder = GetFolder(_name);
			DestroyImmediate(folder.gameObject);
			folders.Remove(_name);
		}
		private void OnApplicationQuit() {
			Save();
		}
		private void OnApplicationPause(bool _isPaused) {
			// Saves on both pause and resume.
			Save();
			if (!IsCurrent()) { return; }
			if (_isPaused) {
				pauseTime = Clocks.UnixTime;
				AutosaveStop();
			}
			else {
				AutosaveBegin();
				// A resume counts as a new session only after a pause longer than the autosave
				// interval. For example, pausing at 1000 and resuming at 1200 gives 200 > 180, so
				// sessionNumber rises.
				if (pauseTime > 0 && Loaded && Clocks.UnixTime - pauseTime > (long)AutosaveInterval) {
					pauseTime = Clocks.UnixTime;
					++sessionNumber;
				}
			}
		}
		private void AutosaveBegin() {
			if (!Application.isPlaying) return;
			if (!IsCurrent()) { return; }
			// Stopping first keeps at most one Autosave loop running. Starting by name is what
			// lets StopCoroutine("Autosave") find it.
			StopCoroutine("Autosave");
			StartCoroutine("Autosave");
		}
		private void AutosaveStop() {
			if (!IsCurrent()) { return; }
			StopCoroutine("Autosave");
		}
		private IEnumerator Autosave() {
			while (true) {
				yield return new WaitForSeconds(AutosaveInterval);
				Save();
			}
		}
		public Coroutine CheckUploadedProfile(Action<CloudInfo> _onComplete) {
			return StartCoroutine(checkUploadedProfile(_onComplete));
		}
		/// <summary>
		/// Expects a reply of at least three colon-separated integers: two times in seconds since
		/// 1970 and a level. SaveTime is the second time shifted by the gap between the local clock
		/// and the first time. For example, with 1000 and 900 and a local clock 60 seconds past
		/// 1000, SaveTime is 960. Any parse failure reports null.
		/// </summary>
		private IEnumerator checkUploadedProfile(Action<CloudInfo> _onComplete) {
			var www = new WWW(ServerConfig.uServer + ServerConfig.uProfile, ServerDataTransfer.makeRequest(ServerModeName.SIGNED_IN, new MessageArgs {
				{ StoreParamName.PLAYER_ID, UserId },
			}));
			yield return www;

			var output = www.text.Split(':');
			int date1970, date, level;
			if (output.Length > 2 && int.TryParse(output[0], out date1970) && int.TryParse(output[1], out date) && int.TryParse(output[2], out level)) {
				var nowClient = new DateTime(1970, 1, 1, 0, 0, 0, 0); nowClient = nowClient.AddSeconds(date1970);
				var nowServer = new DateTime(1970, 1, 1, 0, 0, 0, 0); nowServer = nowServer.AddSeconds(date);
				_onComplete.Execute(new CloudInfo {
					Level = level,
					SaveTime = nowServer + (DateTime.Now - nowClient),
				});
			}
			else {
				_onComplete.Execute(null);
			}
		}
		public Coroutine Load(string _userID = null, bool _loadDefaultOnError = false) {
			return StartCoroutine(doLoad(_userID, _loadDefaultOnError));
		}

		public byte[] ToByte(string pID) {
            zipLoader z = new zipLoader();
            return z.getZip(pID, param);
        }

		private const string Sole = "CityBuilderFile";

		private static Dictionary<string, string> param;

		/// <summary>
		/// Size of save slot
		/// </summary>
        public const int SavesCount = 3;

		/// <summary>
		/// True if any of the slots data_0 … data_2 exists as a key, even when it holds an empty
		/// string.
		/// </summary>
		public static bool HaveSaves {
			get {
				for (int i = 0; i < SavesCount; ++i) {
					if (PlayerPrefs.HasKey("data_" + i)) {
						return true;
					}
				}
				return false;
			}
		}
		
        /// <summary>
        /// created is true only for the first load of this instance from local data; it drives the
        /// session increment and slot rotation at the end. With a user id, the data comes from
        /// prefs or else the server. If no uid resulted and no fallback was asked for, the
        /// coroutine stops before changing Active, and Loaded stays false.
        /// </summary>
        private IEnumerator doLoad(string _userID = null, bool _loadDefaultOnError = false) {
			this.userID = _userID;
			var name = _userID ?? Sole;
			var created = !Loaded && _userID == null;
			Loaded = false;
			VersionLoaded = Player.VersionCurrent;
			bool anySaveExists = false;
			if (_userID != null) {
				if (!ServerDataTransfer.getDataFromPref(_userID, _userID)) {
					yield return StartCoroutine(ServerDataTransfer.getDataFromServer(_userID));
				}
				anySaveExists = !string.IsNullOrEmpty(ServerDataTransfer.lastUID);
				if (!anySaveExists && !_loadDefaultOnError) {
					yield break;
				}
			}
			Player.Active = this;
			OnBeforeLoad.Execute(this, created);
			yield return null;
			if (_userID == null) {
				// Get Current Save
				anySaveExists = HaveSaves;
				if (anySaveExists) {
					// Slots are tried newest first, and the first one that loads stops the search.
					for (int i = 0; i < SavesCount; i++) {
						bool success;
						try {
							success = ServerDataTransfer.getDataFromPref(Sole, "data_" + i);
						}
						catch (Exception e) {
							success = false;
							Debug.LogError("Err " + e.Message);
						}
						if (success) break;
						Debug.LogError("Failed to load Profile #" + i);
					}
				}
			}

			IsNewProfile = !anySaveExists;
			var str = ServerDataTransfer.getCachedString(name, "lvl");

			if (string.IsNullOrEmpty(str)) {
				this._level = LevelDefault;
			}else {
				this._level = Int32.Parse(str);
			}
			str = ServerDataTransfer.getCachedString(name, "sno");
			if (string.IsNullOrEmpty(str)) {
				this.sessionNumber = 0;
			}else {
				this.sessionNumber = Int32.Parse(str);
			}
			if (created) {
				++this.sessionNumber;
			}
			str = ServerDataTransfer.getCachedString(name, "time");
			if (!string.IsNullOrEmpty(str)) {
				Clocks.totalTimeInGame = long.Parse(str);
			}
			str = ServerDataTransfer.getCachedString(name, "ver");
			if (!string.IsNullOrEmpty(str)) {
				VersionLoaded = new GameVersion(str);
			}else {
				// A local save without a version is treated as 1.0, so IsVersionChanged and
				// OnVersionChanged fire after loading. Server or fresh profiles take the current
				// version.
				VersionLoaded = anySaveExists && _userID == null ? new GameVersion(1, 0) : Player.VersionCurrent;
			}

			str = ServerDataTransfer.getCachedString(name, "imei");
			_IMEI = string.IsNullOrEmpty(str) ? null : str;

			str = ServerDataTransfer.getCachedString(name, "last");
			LastSaveUpdated = DateTime.Now;
			if (!string.IsNullOrEmpty(str)) {
				this.LastSave = DateTime.FromBinary(str.Cast(DateTime.Now.ToBinary()));
				float diff;
				// Same day-mark arithmetic as IsTimeReachedNow, with hour 5. A diff of 1 up to
				// just below 2 means exactly one mark passed, so both flags are set; diff 2 or
				// more means a day was skipped. On a parse failure, 1.1 sets both flags.
				try {
					var datePresent = LastSaveUpdated;
					var dateHour = new DateTime(LastSave.Year, LastSave.Month, LastSave.Day, DateChangeHour, 0, 0);
					var duration = datePresent - dateHour + new TimeSpan(LastSave.Hour < DateChangeHour ? 1 : 0, 0, 0, 0);
					diff = (float)duration.TotalDays;
				}
				catch (Exception e) {
					Debug.LogError("Date Parse Error! " + e);
					diff = 1.1f;
				}
				IsDateChanged = diff >= 1;
				IsDaily = diff < 2;
				if (diff < 0 && _userID == null) {
					if (SocialManager.player == null) {
						Debug.LogError("Clock is going backward. Probably a cheater: " + this.UserId);
					}
					else {
						Debug.LogError("Clock is going backward. Probably a cheater: " + SocialManager.player.FaceBookID);
					}
				}
			}
			else {
				this.LastSave = DateTime.Now;
				IsDateChanged = true;
				IsDaily = false;
			}
			var hasErrors = false;
			// Every component gets BeforeDeserialize before any of them deserializes. A missing
			// entry is passed as null so the component can reset itself. A failure marks hasErrors
			// and loading goes on with the rest.
			foreach (var _comp in this.Components) {
				_comp.BeforeDeserialize();
			}
            string json;
			foreach (PlayerStored _comp in this.Components) {
				JsonObject jsonObject = null;
				string id = _comp.GetNameShort();
				json = ServerDataTransfer.getCachedString(name, id);
				try {
					if (!string.IsNullOrEmpty(json)) {
						jsonObject = JsonObject.FromJson(json);
					}
					_comp.Deserialize(jsonObject);
				} catch (Exception ex) {
					Debug.LogError("Deserialization error for component " + _comp.GetNameFull() + ": " + ex);
					hasErrors = true;
				} 
			}
			// Copies all cached keys into param, so keys no component owns are written back by the
			// next Save.
			if (this.IsCurrent() && ServerDataTransfer.GetCachedString(name) != null) {
				foreach (KeyValuePair<string, string> pair in ServerDataTransfer.GetCachedString(name)) {
					Player.param[pair.Key] = pair.Value;
				}
			}
			yield return null;
			// When any component failed, Loaded stays false and Save refuses to write. The
			// dialog's "No" button re-enables saving, and the early break skips slot rotation.
			this.Loaded = !hasErrors;
			try {
				OnLoaded.Execute(this, created);
			} catch (Exception ex) {
				Debug.LogError("OnLoaded error: " + ex);
			}
			yield return null;
			try {
				OnAfterLoaded.Execute(this, created);
			} catch (Exception ex) {
				Debug.LogError("OnAfterLoaded error: " + ex);
			}
			if (this.IsVersionChanged) {
				OnVersionChanged.Execute(this, this.VersionLoaded);
			}
			if (hasErrors && _userID == null) {
				UIDialog.ShowQueued("Error", "There was an error during loading. Do you wish to disable saving so your savegames won't get broken?", new UIDialog.ButtonInfo[] {
					new UIDialog.ButtonInfo("Yes (Recommended)", null, UIDialog.ButtonType.Blue, false),
					new UIDialog.ButtonInfo("No", () => { this.Loaded = true; }, UIDialog.ButtonType.Red, false),
				});
				yield break;
			}
			yield return null;
			if (created) {
				// Shifts backups up one slot, from the highest index down (data_1 to data_2, then
				// data_0 to data_1), so no slot is overwritten before it is copied. data_0 is then
				// overwritten by the next Save.
				for (int i = SavesCount - 2; i >= 0; --i) {
					if (PlayerPrefs.HasKey("data_" + i)) {
						PlayerPrefs.SetString("data_" + (i + 1), PlayerPrefs.GetString("data_" + i));
					}
				}
				PlayerPrefs.Save();
				if (SocialManager.player != null && !string.IsNullOrEmpty(SocialManager.player.FaceBookID)) {
					StartCoroutine(ServerDataTransfer.SaveDataOnServer(ServerDataTransfer.UIDatServer, new Dictionary<string, string>(param), new MessageArgs {
						{ StoreParamName.PLAYER_ID, ServerDataTransfer.UIDatServer },
					}));
				}
			}
			yield break;
		}

		/// <summary>
		/// Saves only for the current, fully loaded player. _forced bypasses the CanSave veto but
		/// not these two checks.
		/// </summary>
		public void Save(bool _forced = false, bool _toServer = false) {
			if (!IsCurrent()) {
				return;
			}
			if (!Loaded) {
				Debug.LogError("Can't save - not loaded yet.");
				return;
			}
			if (!_forced && Player.CanSave != null) {
				bool _canSave = true;
				Player.CanSave(ref _canSave);
				if (!_canSave) {
					Debug.LogWarning("Saving was blocked. Not really an error.");
					return;
				}
			}
			foreach (var _component in Components) {
				if (!_component.CanSave()) {
					continue;
				}
				try {
					var jsonObject = _component.Serialize();
					// A null serialization is stored as an empty string, while a null JSON result
					// is logged and the previous param value for that component is kept.
					var json = jsonObject == null ? string.Empty : jsonObject.ToJson();
					if (json == null) {
						Debug.LogError("Json Serialization error for component " + _component.GetNameFull());
						continue;
					}
					param[_component.GetNameShort()] = json;
				}
				catch (Exception _exc) {
					Debug.LogError("Attention! Serialization error in " + _component.GetNameFull() + " " + _exc.Message);
				}
			}
            // Writes to storage only if the "en" and "it" entries each hold at least two
            // characters, which the log messages treat as entities and items. Otherwise param is
            // updated but nothing is persisted and OnSaved is not raised.
            if (!param.ContainsKey("en") || param["en"].Length < 2) {
                Debug.LogError("Warning! Empty Entities!");
            }
            else {
                if (!param.ContainsKey("it") || param["it"].Length < 2) {
                    Debug.LogError("Warning! Empty Items!");
                }
                else {
                    param["lvl"] = level.ToString();
                    param["time"] = Clocks.totalTimeInGame.ToString();
                    param["last"] = DateTime.Now.ToBinary().ToString();
                    param["imei"] = IMEI;
                    param["sno"] = sessionNumber.ToString();
                    param["ver"] = CurrentBundle.version;
                    param["zip"] = "fix";

                    ServerDataTransfer.SaveDataOnPref(Sole, param, "data_0");
                    PlayerPrefs.Save();
                    LastSaveUpdated = DateTime.Now;
                    OnSaved.Execute(this);
                }
            }
		}

        /// <summary>
        /// Blanks every slot instead of deleting it, so the keys stay present and hold empty
        /// strings.
        /// </summary>
        public void Delete() {
			for (int i = Player.SavesCount - 1; i >= 0; --i) {
				PlayerPrefs.SetString("data_" + i, string.Empty);
			}
			PlayerPrefs.Save();
		}
		public static void DeleteFull() {
			// Save and Plater Settings
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
		}

		public void Print() {
			// Reads the PlayerPrefs entries named "lvl" and after each component's short name.
			// These are not the data_N slots that Save writes.
			Debug.Log("Level:" + (PlayerPrefs.HasKey("lvl") ? PlayerPrefs.GetInt("lvl") : LevelDefault));
			foreach (var x in Components) {
				if (PlayerPrefs.HasKey(x.GetNameShort())) {
					Debug.Log(x.GetNameShort() + " : " + PlayerPrefs.GetString(x.GetNameShort(), "null"));
				}
			}
		}
	}
}
