/*
 * Connects the game to Tapjoy. Once a connection succeeds, it fetches the currency balance and
 * creates two placements that both static ShowBanner and ShowOffers read: a banner (named by
 * isLegal) and the "Default" offers placement. Update runs a countdown that shows the banner
 * periodically and stops for good once the player has bought a bank bundle (when isLegal) or is
 * below level 6. Positive earned balances are spent back to Tapjoy and shown in the UITapJoy
 * window, and grants that come too close together are deferred through a delayed balance query.
 * The player's level is passed to Tapjoy on level-up and on load.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using TapjoyUnity;
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;

namespace Mimenia.SDK.Plugins
{
    public class TapjoyMimenia : MonoBehaviour
    {
		[System.NonSerialized]
        public bool isConnected;

        private long lastTimeAdd;
        
		private static TJPlacement place;
		private static TJPlacement banner;

        private static bool isLegal = true;

        void Awake ()
        {
            // Read once here and later used by Update, ShowBanner and the choice of banner
            // placement.
            isLegal = NativeTools.isLegal;

            Tapjoy.OnConnectSuccess += HandleConnectSuccess;
            Tapjoy.OnConnectFailure += HandleConnectFailure;

            Tapjoy.OnGetCurrencyBalanceResponse += OnGetCurrencyBalanceResponseHandler;
            Tapjoy.OnGetCurrencyBalanceResponseFailure += OnGetCurrencyBalanceResponseFailureHandler;
            Tapjoy.OnEarnedCurrency += OnGetCurrencyEarnedHandler;
            
			Player.OnAfterLoaded += OnGameLoaded;
			Player.OnLevelUp += OnLevelUp;

			// If Tapjoy connected before this component existed, the success event will not fire
			// again, so setup runs directly.
			if (Tapjoy.IsConnected)
				HandleConnectSuccess ();
        }
        
		private void OnLevelUp (Player pPlayer)
		{
			Tapjoy.SetUserLevel (Player.Current.level);
		}
		
		void OnGameLoaded (Player pPlayer, bool firstLoad)
		{
			if (pPlayer.IsCurrent ())
				Tapjoy.SetUserLevel (Player.Current.level);
		}

		void OnDestroy ()
		{
			Tapjoy.OnConnectSuccess -= HandleConnectSuccess;
            Tapjoy.OnConnectFailure -= HandleConnectFailure;

            Tapjoy.OnGetCurrencyBalanceResponse -= OnGetCurrencyBalanceResponseHandler;
            Tapjoy.OnGetCurrencyBalanceResponseFailure -= OnGetCurrencyBalanceResponseFailureHandler;
            Tapjoy.OnEarnedCurrency -= OnGetCurrencyEarnedHandler;
		}

		/// <summary>
		/// Seconds left until the next banner. deltatime is the base interval that ShowBanner
		/// restores.
		/// </summary>
		private static float timer = 240;
		private static float deltatime = 240;

		void Update()
		{
			// -15 means the countdown has stopped. Once it is set, banners never show again for
			// the rest of the run.
			if (timer < -15)
				return;
				
			timer -= Time.deltaTime;
			if (timer < 0 && timer > -10)
			{
				// Evaluated as (a bundle was bought and isLegal) or level below 6. Either case
				// stops the countdown instead of showing a banner.
				if (!string.IsNullOrEmpty(BankBundles.Buyed()) && isLegal || Player.Current.level < 6)
					timer = -15;
				else
					ShowBanner ();
			}
		}
		
		/// <summary>
		/// Saves the player and restarts the countdown (240 s, or 480 s when isLegal) before
		/// checking the placement. If content is not ready, it only requests content, so a later
		/// call can show it.
		/// </summary>
		public static void ShowBanner ()
		{
			Player.Current.Save (true);
			timer = deltatime;
			if (isLegal)
				timer *= 2;
			
			if (banner == null)
				return;
				
			if (banner.IsContentReady())
			{
				banner.ShowContent();
			}
			else
			{
				banner.RequestContent();
			}
		}
		
        public static bool OffersCached
        {
        	get
        	{
        		if (place == null)
        			return false;
        		
        		return place.IsContentReady();
        	}
        }
        
        /// <summary>
        /// Without a placement, no connection has succeeded yet, so a "no_internet" message is
        /// shown. After showing, the next ad is requested at once. If nothing is ready, this tap
        /// only starts a request.
        /// </summary>
        public static void ShowOffers ()
        {
        	if (place == null)
        	{
        		SoaringText.instance.Init (Language.Get("no_internet"));
        		return;
        	}
        	
        	if (place.IsContentReady())
            {
                place.ShowContent();
                place.RequestContent();
            }
            else
            {
            	place.RequestContent();
            }
        }
        
        void OnApplicationPause (bool p)
        {
            // On resume, any pending delayed query is cancelled and a fresh one starts, so only
            // one balance request is queued.
            if (!p)
            {
                StopAllCoroutines();
                StartCoroutine(lateAsk());
                if (place != null && !place.IsContentReady())
                	place.RequestContent();
            }
        }
        
        IEnumerator lateAsk ()
        {
            yield return new WaitForSeconds(2);
            Tapjoy.GetCurrencyBalance();
        }

        void addItems (int balance)
        {
            // A grant less than 5 Clocks.time units after the previous one is not spent. A balance
            // query 2 s later brings it back through addItems. Otherwise the whole balance is
            // spent and the amount is shown.
            if (Clocks.time - lastTimeAdd < 5)
            {
                StopAllCoroutines();
                StartCoroutine(lateAsk());
            }
            else
            {
                lastTimeAdd = Clocks.time;
                Tapjoy.SpendCurrency(balance);
                GUIManager.Instance.GetWindow<UITapJoy>().Show(balance);
            }
        }

        private void OnGetCurrencyEarnedHandler(string currencyName, int balance)
        {
            // Zero or negative balances are ignored, so the window is never shown with nothing
            // earned.
            if (balance > 0)
                addItems(balance);
        }

        private void OnGetCurrencyBalanceResponseHandler(string currencyName, int balance)
        {
            if (balance > 0)
                addItems(balance);
        }

        private void OnGetCurrencyBalanceResponseFailureHandler(string errorMessage)
        {
        }

        public void HandleConnectSuccess()
        {
            Tapjoy.GetCurrencyBalance();
            isConnected = true;
            // The banner is requested right away. ShowBanner then shows it if ready, or requests
            // again, and also restarts the countdown.
            banner = TJPlacement.CreatePlacement(isLegal ? "Banner" : "Com video");
            banner.RequestContent();
            place = TJPlacement.CreatePlacement("Default");
            place.RequestContent();
            ShowBanner ();
            
        }

        public void HandleConnectFailure()
        {
        }

        public void HandleViewWillOpen(int viewType)
        {
        }

        public void HandleViewDidOpen(int viewType)
        {
        }

        public void HandleViewWillClose(int viewType)
        {
        }

        public void HandleViewDidClose(int viewType)
        {
            // Refreshes the balance after a view closes, so anything earned inside it is granted.
            Tapjoy.GetCurrencyBalance();
        }
    }
}
