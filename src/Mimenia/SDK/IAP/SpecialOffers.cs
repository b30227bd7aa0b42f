/*
 * Runs timed special purchase offers. When the current player loads or levels up, RefreshOffers
 * picks the first OfferType in the serialized list whose level and purchase-sum limits fit, and
 * StartOffer sets a static end time. Update then checks every half second and either pushes the
 * remaining time to the main interface or ends the offer. StopOffer runs on expiry or when the
 * offered good is bought; it clears the offer and starts a cooldown in the static timeout. Both
 * timestamps are saved under "offers" for the current player only, and loading them runs the
 * selection again.
 */
using UnityEngine;
using System;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Config;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;


namespace Mimenia.SDK.IAP
{
	/// <summary>
	/// Serialized settings of one offer: the bundle sold (_tag), the bundle whose price it is
	/// compared against (_baseTag), eligibility limits, and durations counted in the same units as
	/// Clocks.time.
	/// </summary>
	[System.Serializable]
	public class OfferType
	{
		public string _tag;
		public string _baseTag;
		

		public int LevelStart;
		
		/// <summary>
		/// When set, the player's BankBundles.BuySum must lie within minPays to maxPays inclusive;
		/// otherwise only the level check applies.
		/// </summary>
		public bool CheckPays;
		public int minPays;
		public int maxPays;
		/// <summary>
		/// offerTime is added to Clocks.time when the offer starts, and Cooldown is added when it
		/// stops, which blocks new offers until then.
		/// </summary>
		public int offerTime = 3600;
		public long Cooldown = 43200;
		
		public VirtualGood myGood
		{
			get
			{
				return BankBundles.getByTag(_tag);
			}
		}
		public VirtualGood baseGood
		{
			get
			{
				return BankBundles.getByTag(_baseTag);
			}
		}
		/// <summary>
		/// Percent saved against the base bundle, rounded to an int and recomputed from both bundle
		/// lookups on each read.
		/// </summary>
		public int sale
		{
			get
			{
				return Mathf.RoundToInt(100 - myGood._price / baseGood._price * 100);
			}
		}
	}
	
	
	public class SpecialOffers : MonoBehaviour
	{
		public List<OfferType> offers = new List<OfferType>();
		

		/// <summary>
		/// Static so the timestamps outlive an instance and can be read by UISuperOfferInterface;
		/// -1 means unset. timeout is when the cooldown ends, and offertime is when the running
		/// offer ends.
		/// </summary>
		public static long timeout = -1;
		public static long offertime = -1;

		OfferType Offer;

		/// <summary>
		/// Seconds left until Update next checks the offer state.
		/// </summary>
		private float _tm = -1;

		void Start()
		{

			Player.OnLoaded += OnPlayerLoad;
			Player.OnLevelUp += LevelUp;

			PlayerItems.OnGlobalPurchased += OnGlobalPurchased;
			
			// Persists timeout and offertime with the player's data; Save and Load act only for
			// the current player.
			PlayerData.SerializationSubscribe<JsonObject>("offers", Save, Load);

			UIMainInterface.MainInterface.SpecialOfferButton.onClick.AddListener(ShowOffer);

			ReFreshUI();
		}
		
		void OnDestroy()
		{
			Player.OnLevelUp -= LevelUp;
			Player.OnLoaded -= OnPlayerLoad;
			PlayerItems.OnGlobalPurchased -= OnGlobalPurchased;
			PlayerData.SerializationUnsubscribe("offers");

			UIMainInterface.MainInterface.SpecialOfferButton.onClick.RemoveAllListeners();
		}
		
		void OnGlobalPurchased(VirtualGood pGood)
		{
			// Buying the offered bundle ends the offer at once and starts its cooldown.
			if(active && pGood.Equals(Offer.myGood))
			{
				StopOffer();
			}
		}

		void OnPlayerLoad(Player pPlayer, bool arg2)
		{			
			RefreshOffers(pPlayer.IsCurrent());
		}

		public void LevelUp(Player pPlayer)
		{
			RefreshOffers(pPlayer.IsCurrent());
		}

		void ShowOffer()
		{
			if(active)
			{
				GUIManager.Instance.GetWindow<UISuperOfferInterface>().Show(Offer);
			}
			else
			{
				ReFreshUI();
			}
		}
		
		
		/// <summary>
		/// Throttled by _tm. While an offer exists, every half second it either ends the expired
		/// offer or shows the remaining time. With no offer and a set timeout, it retries selection
		/// every two seconds.
		/// </summary>
		void Update()
		{
			if(_tm > 0)
			{
				_tm -= Time.deltaTime;
			}
			else if(Offer != null)
			{
				_tm = 0.5f;

				if(offertime < Clocks.time)
				{
					StopOffer();
				}
				else
				{
					UIMainInterface.MainInterface.UpdateOfferTime(offertime - Clocks.time);
				}
			}
			else if(timeout > 0)
			{
				_tm = 2;

				RefreshOffers(Player.Current.IsCurrent());
			}
			else if(timeout > Clocks.time)
			{
				_tm = Clocks.time - timeout;
			}
			else
				_tm = 1000;
		}
		
		void StopOffer()
		{
			if(Offer != null)
			{
				offertime = -1;
				// No new offer can start until Cooldown has passed, because RefreshOffers compares
				// timeout with Clocks.time.
				timeout = Clocks.time + Offer.Cooldown;
				Offer = null;
			}
			ReFreshUI();
			_tm = 0.5f;
		}
		
		/// <summary>
		/// Selects only when the cooldown has passed and no offer is active, and only for the
		/// current player. It scans offers in list order and keeps the first that passes the
		/// pay-range and level checks; Offer is reset to null on each rejection, so a fully
		/// rejected list leaves no offer. Example: with BuySum 20 and level 5, an offer with
		/// CheckPays, min 10, max 50 and LevelStart 3 is taken, while one with LevelStart 8 is
		/// skipped.
		/// </summary>
		void RefreshOffers(bool pIsOn)
		{
			if(timeout < Clocks.time && !active)
			{
				if(pIsOn)
				{
					int _buySum = BankBundles.BuySum;
					int _level = Player.Current.level;
					
					Offer = null;
					
					for(int i = 0; i < offers.Count; i++)
					{
						Offer = offers[i];
						
						if(Offer != null && Offer.CheckPays)
						{
							if(_buySum < Offer.minPays)
							{
								Offer = null;
								continue;
							}
							
							if(_buySum > Offer.maxPays)
							{
								Offer = null;
								continue;
							}
						}
						
						if(Offer != null && Offer.LevelStart > _level)
						{
							Offer = null;
						}
						else if(Offer != null && timeout > 0 && Offer.Cooldown < timeout - Clocks.time)
						{
							Offer = null;
						}
						else if(Offer != null)
							break;
					}
					
					if(Offer != null)
					{
						StartOffer(Offer);
					}
				}
			}
			ReFreshUI();
			_tm = 0.5f;
		}
		
		/// <summary>
		/// Keeps an unexpired offertime, so a reloaded offer resumes rather than restarting its
		/// timer; setting timeout to -1 marks the cooldown as over.
		/// </summary>
		void StartOffer(OfferType pOffer)
		{
			if(offertime < Clocks.time)
			{
				offertime = Clocks.time + pOffer.offerTime;				
			}
			timeout = -1;

			ReFreshUI();
		}
		
		void ReFreshUI()
		{
			UIMainInterface.MainInterface.RefreshOfferButton(active && Player.Current.IsCurrent());
		}
		
		/// <summary>
		/// True only while an offer is chosen, its end time has not passed and no cooldown is
		/// running.
		/// </summary>
		bool active
		{
			get
			{
				if(Offer == null)
					return false;
				if(offertime < Clocks.time)
				{
					return false;
				}
				if(timeout > Clocks.time)
				{
					return false;
				}
				return true;
			}
		}
		
		/// <summary>
		/// Returns null for other players. The keys "to" and "ot" are written only when the
		/// timestamps are positive, so Load reads a missing key as -1.
		/// </summary>
		JsonObject Save(Player pPlayer)
		{
			JsonObject result = null;
			if(pPlayer.IsCurrent())
			{
				result = new JsonObject();
				
				if(timeout > 0)
					result.Add("to", timeout);
				if(offertime > 0)
					result.Add("ot", offertime);
			}
			return result;
		}
		
		void Load(Player pPlayer, JsonObject _data)
		{
			if(pPlayer.IsCurrent())
			{
				if(_data == null)
				{
					offertime = -1;
					timeout = -1;
				}
				else
				{
					if(_data.ContainsKey("ot"))
						offertime = _data.Get<long>("ot", 0);
					else
						offertime = -1;
					if(_data.ContainsKey("to"))
						timeout = _data.Get<long>("to", 0);
					else
						timeout = -1;
				}
				
				// Runs selection again, so a saved, unexpired offer resumes through StartOffer or
				// a new one is picked.
				RefreshOffers(true);
			}
		}
	}
}
