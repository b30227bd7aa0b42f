// Stand-in for GarleTraSDK's ChannelAdsClient (a publisher's channel SDK for ads), offline: an ad shown closes at once
// unrewarded (OnAdClosed only). Test-only: a test's own code may set ChannelAdsClient.TestAdsRewarded = true, and a
// shown ad then raises OnAdRewarded before OnAdClosed; nothing else sets it.
using System;

namespace GarleTraSDK.ChannelAds.Common {
    public class ChannelAdsClient {
        /// <summary>Test-only: when true, every shown ad rewards before it closes. False unless a test sets it.</summary>
        public static bool TestAdsRewarded;

        public event EventHandler<AdFailedToLoadEventArgs> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;

        string adId;

        /// <summary>Sets this client up for the channel's ad slot adId (banner, interstitial or rewarded video).</summary>
        public void CreateChannelAds(string adId) {
            this.adId = adId;
        }

        public void ShowChannelAds() {
            GarleTraSDK.Channel.Utils.Log("ChannelAdsClient: ad " + adId + " closed" + (TestAdsRewarded ? " rewarded" : " unrewarded"));
            if (TestAdsRewarded && OnAdRewarded != null)
                OnAdRewarded(this, new AdFailedToLoadEventArgs());
            if (OnAdClosed != null)
                OnAdClosed(this, EventArgs.Empty);
        }
    }

    /// <summary>The arguments of an ad event.</summary>
    public class AdFailedToLoadEventArgs : EventArgs {
    }
}
