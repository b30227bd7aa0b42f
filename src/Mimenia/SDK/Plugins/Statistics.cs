/*
 * Forwards game-wide static events (level-ups, player loads, item changes, storage upgrades,
 * quest-action ends, finished entities and purchases) to Firebase Analytics from a single live
 * component. Awake subscribes the handlers and OnDestroy removes them. The handlers are mostly
 * static and share static state: FirstSession, lastQuater and the IsLogEvent gate, which most of
 * them check before sending. Many events carry the current level plus coin and gem counts as
 * parameters. Every Firebase call sits in a try/catch, so an analytics failure is written to the
 * Unity log instead of escaping into the code that raised the event.
 */
using UnityEngine;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tutorial;
using Mimenia.SDK.Entities;
using Mimenia.SDK.SocialPlatforms;
using Firebase.Analytics;

namespace Mimenia.SDK.Plugins
{
	public class Statistics : MonoBehaviour
	{
		public int tutorialMaxLevel = 5;
		
		/// <summary>
		/// True when there is no current player or the level is at most tutorialMaxLevel; with the
		/// default of 5, level 5 still counts as tutorial and level 6 does not.
		/// </summary>
		private bool isTutorial
		{
			get
			{
				return Player.Current == null || Player.Current.level <= tutorialMaxLevel;
			}
		}

		private static string exLoadEvent = "";
		/// <summary>
		/// When set, tutorial stages are also logged under a copy of the key with the suffix "_s1",
		/// and experience-quarter events are sent.
		/// </summary>
		public static bool FirstSession;
		private static Statistics instance;
		
		/// <summary>
		/// Last quarter value returned by _PlayerExperience.LevelQuater, so each quarter is
		/// reported once when it changes rather than on every experience update.
		/// </summary>
		private static int lastQuater;
		public static void UserStuck (string pItem)
		{
			
		}
		
		public static void VoteRequest ()
		{
		}
		
		public static void VoteFollow ()
		{
		}
		
		private static long pauseTime;

        private static bool isLegal = true;

		private void LevelUp(int pLevel)
		{
		}
		
		public static void CityRenamed ()
		{
		}
		
		public static void TrackPurchase (VirtualGood pGood)
		{
		}
				
		public static void SetAge(int pVal)
		{
		}
		public static void SetGender(string pVal)
		{
		}
		/// <summary>
		/// Collects runs of digits and treats the first run of exactly four digits that is followed
		/// by a non-digit as a year. For "1990-05-12", "1990" ends at '-' and SetAge gets the
		/// current year minus 1990. For "12/05/1990" the runs "12" and "05" are discarded, and
		/// "1990" is never checked because no character follows it.
		/// </summary>
		public static void SetBDate(string pVal)
		{
			string Age = string.Empty;
			foreach (char c in pVal)
				if (c >= '0' && c <= '9') Age += c;
				else 
				{
					if (Age.Length == 4)
					{
						int y = 0;
						if (int.TryParse (Age, out y))
						{
							SetAge(System.DateTime.Now.Year - y);
							break;
						}
					}
					// Any non-digit resets the run, so a run that is not four digits, or does not
					// parse, starts over with the next digits.
					Age = string.Empty;
				}
		}

		public static void SetUserFriendCount (int pCount)
		{
		}
		
		private void CurrencyChange (string pCurrency, int pCount, StatisticTag pTag, GameObject pObject)
		{
		}
		
		public static void PreloaderPhase (int pNumber, int pSubNum = 0)
		{
		}
		
		/// <summary>
		/// Events are sent only once a current player exists, reports itself current and has
		/// finished loading.
		/// </summary>
		private static bool IsLogEvent()
		{
			return isLegal && Player.Current != null && Player.Current.IsCurrent() && Player.Current.Loaded;
		}

		private void OnApplicationPause (bool _isPaused)
		{
		}
		
		static string FireBaseName (string pName)
		{
			return "";
		}
		
		void Awake ()
		{
			// The first instance becomes the singleton and subscribes. Later copies destroy their
			// GameObject, so the static handlers are not added twice, which would send every event
			// twice.
			if (instance == null)
			{
				instance = this;
				Player.OnLevelUp += OnPlayerLevelUp;
				Player.OnAfterLoaded += OnPlayerLoaded;
				Items.PlayerItems.OnGlobalItemsUpdate += OnItemChanged;
				Items.PlayerItems.OnGlobalStorageUp += OnStorageUpgraded;
				Items.PlayerItems.OnGlobalPurchased += OnPurchase;
				QuestActions.OnGlobalQuestActionEnd += OnTutorialEnd;
				EntityBuilder.OnGlobalBuilt += OnEntityComplete;
			}
			else
			    Destroy (gameObject);
		}

		void OnDestroy ()
		{
			// A destroyed duplicate never subscribed, and because the handlers are static, letting
			// it unsubscribe would detach the live instance's handlers.
			if (instance != this)
				return;
			Player.OnLevelUp -= OnPlayerLevelUp;
			Player.OnAfterLoaded -= OnPlayerLoaded;
			Items.PlayerItems.OnGlobalItemsUpdate -= OnItemChanged;
			Items.PlayerItems.OnGlobalStorageUp -= OnStorageUpgraded;
			Items.PlayerItems.OnGlobalPurchased -= OnPurchase;
			QuestActions.OnGlobalQuestActionEnd -= OnTutorialEnd;
			EntityBuilder.OnGlobalBuilt -= OnEntityComplete;
		}

		void OnPlayerLevelUp (Player pPlayer)
		{
			LevelUp(pPlayer.level);
		}

		void OnTutorialStage (TutorialBase pTutorial, int pStageNum)
		{
			if (!IsLogEvent () || !isTutorial)
				return;

			string key = string.Empty;
			// A missing or unnamed stage gives a key built from the tutorial name alone; otherwise
			// the stage number and stage name are appended.
			if (pTutorial.Stage == null || string.IsNullOrEmpty (pTutorial.Stage.name))  
				key = FireBaseName ("t_" + pTutorial.name);
			else
				key = FireBaseName ("t_" + pTutorial.name + " " + pStageNum + "_" + pTutorial.Stage.name);
			try
			{
				FirebaseAnalytics.LogEvent (key);
				if (FirstSession)
					FirebaseAnalytics.LogEvent (key + "_s1");
			}
			catch (System.Exception ex)
			{
				UnityEngine.Debug.LogError ("Send event error " + ex.Message);
			}
		}

        private void OnItemChanged(int pId, int pCount, GameObject pObject, StatisticTag pStatisticTag)
        {
            // The bank and basic currency ids go to CurrencyChange with that currency's name.
            // Experience gains are tracked only during the first session.
            if (Player.Current != null && Player.Current.Loaded)
            {
                if (pId == ItemDatabase.instance.bankCurrencyId)
                    CurrencyChange(ItemDatabase.instance.bankCurrency.name, pCount, pStatisticTag, pObject);
                else if (pId == ItemDatabase.instance.basicCurrencyId)
                    CurrencyChange(ItemDatabase.instance.basicCurrency.name, pCount, pStatisticTag, pObject);
                else if (FirstSession && pId == Player.Current.Items.Experience.id)
                {
                    int quater = _PlayerExperience.LevelQuater(Player.Current);
                    // Quarters outside 1..3 are remembered but not sent, so the next quarter 1
                    // still counts as a change. Example: at level 4, moving from quarter 1 to 2
                    // sends "quater_4_2_s1" once, and further experience within quarter 2 sends
                    // nothing.
                    if (quater > 3 || quater < 1)
                    {
                        lastQuater = quater;
                        return;
                    }
                    if (quater != lastQuater)
                    {
                        lastQuater = quater;
                        string key = string.Format("quater_{0}_{1}_s1", Player.Current.level, quater);
                        try
                        {
                            FirebaseAnalytics.LogEvent(key, new[] {
                                new Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                                new Parameter(Player.Current.Items.Coins.name, Player.Current.Items.Coins.Count.ToString()),
                                new Parameter(Player.Current.Items.Gems.name, Player.Current.Items.Gems.Count.ToString())
                            });
                        }
                        catch (System.Exception ex)
                        {
                            UnityEngine.Debug.LogError("Send event error " + ex.Message);
                        }
                    }
                }
            }
        }

        private static void OnPlayerLoaded(Player pPlayer, bool pIsFirstLoad)
        {
            // Only the current player's first load sends "load_complete". With no social id, the
            // friend count is reported as zero.
            if (pIsFirstLoad && pPlayer.IsCurrent())
            {
                if (!IsLogEvent())
                    return;

                string key = "load_complete";
                try
                {
                    FirebaseAnalytics.LogEvent(key, new[] {
                        new Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                        new Parameter(Player.Current.Items.Coins.name, Player.Current.Items.Coins.Count.ToString()),
                        new Parameter(Player.Current.Items.Gems.name, Player.Current.Items.Gems.Count.ToString())
                    });
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError("Send event error " + ex.Message);
                }

                if (string.IsNullOrEmpty(SocialManager.id))
                    SetUserFriendCount(0);
            }

            // Runs on every load, first or not, and tags the user with the remote-config group
            // whenever one is set.
            if (!string.IsNullOrEmpty(RemoteConfig.groupID))
            {
                try
                {
                    FirebaseAnalytics.SetUserProperty("remote", RemoteConfig.groupID);
                }
                catch (System.Exception ex)
                {
                    UnityEngine.Debug.LogError("Send event error " + ex.Message);
                }
            }
        }

        private static void OnStorageUpgraded(GameObject pStorage, int pLevel)
        {
            // The level comes before the storage name, and "STORAGE" is used when there is no
            // GameObject. For a storage named "Barn" at level 3, the text passed to FireBaseName
            // is "STORAGE_UP_3_Barn".
            string key = FireBaseName(string.Format("STORAGE_UP_{1}_{0}", pStorage != null ? pStorage.name : "STORAGE", pLevel));
            // Upgrades beyond level 20 are not sent. This handler does not check IsLogEvent.
            if (pLevel > 20)
                return;

            try
            {
                FirebaseAnalytics.LogEvent(key, new[] {
                    new Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                    new Parameter(Player.Current.Items.Coins.name, Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(Player.Current.Items.Gems.name, Player.Current.Items.Gems.Count.ToString())
                });
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError("Send event error " + ex.Message);
            }
        }

        private static void OnTutorialEnd(string pName, int pStageNum)
        {
            if (!IsLogEvent())
                return;

            // A negative stage leaves the last part empty: ("intro", -1) gives "end_intro_" and
            // ("intro", 2) gives "end_intro_2".
            string key = string.Format("end_{0}_{1}", pName, pStageNum < 0 ? string.Empty : pStageNum.ToString());
            try
            {
                FirebaseAnalytics.LogEvent(key);
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError("Send event error " + ex.Message);
            }
        }

        private static void OnEntityComplete(EntityBase pEntity, bool pBool)
        {
            if (!IsLogEvent())
                return;

            // The entity's index among the player's entities is sent as the extra "Number"
            // parameter, beside level, coins and gems.
            int number = Player.Current.Entities.GetEntityNo(pEntity);
            string key = string.Format("{0}_{1}", StatisticTag.COMPLETE.ToString(), pEntity.EntityData.name);
            try
            {
                FirebaseAnalytics.LogEvent(key, new[] {
                    new Parameter(FirebaseAnalytics.ParameterLevel, Player.Current.level.ToString()),
                    new Parameter(Player.Current.Items.Coins.name, Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(Player.Current.Items.Gems.name, Player.Current.Items.Gems.Count.ToString()),
                    new Parameter("Number", number)
                });
            }
            catch (System.Exception ex)
            {
                UnityEngine.Debug.LogError("Send event error " + ex.Message);
            }
        }

        private static void OnPurchase(VirtualGood pGood)
        {
            TrackPurchase(pGood);
        }
    }

 }
