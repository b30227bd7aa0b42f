// Stand-in for GarleTraSDK's ChannelClient (a publisher's channel SDK for payments), offline: nothing is ever paid.
// Call("buy", {productId}) answers at once with OnPurchaseFailed; CheckPay finds no missed order to resume.
// Test-only: a test's own code may set ChannelClient.TestPurchasesPaid = true, and "buy" then answers with
// OnPurchaseSuccess instead; nothing else sets it.
using System;
using GarleTraSDK.ChannelSDK.Common;

namespace GarleTraSDK.Channel {
    public class ChannelClient {
        /// <summary>Test-only: when true, every "buy" is answered as paid. False (unpaid) unless a test sets it.</summary>
        public static bool TestPurchasesPaid;

#pragma warning disable CS0067 // raised by a store that fails to start and by a missed order: neither happens offline
        public event EventHandler<PurchaseResultEventArgs> OnInitializeFailed;
        public event EventHandler<PurchaseResultEventArgs> OnResumePurchase;
#pragma warning restore CS0067
        public event EventHandler<PurchaseResultEventArgs> OnPurchaseSuccess;
        public event EventHandler<PurchaseResultEventArgs> OnPurchaseFailed;

        bool initialized;

        /// <summary>Starts the channel's store client (it starts; OnInitializeFailed is for a store that cannot).</summary>
        public void InitStoreClient() {
            initialized = true;
            Utils.Log("ChannelClient: store client started (offline stand-in)");
        }

        /// <summary>Calls a channel method by name: "buy" {productId} answers the purchase; "ShowTips" {text} shows a
        /// notice (here: logs it); any other method is logged and does nothing.</summary>
        public void Call(string method, object[] args = null) {
            var arg = args != null && args.Length > 0 ? Convert.ToString(args[0]) : null;
            switch (method) {
                case "buy":
                    Buy(arg);
                    break;
                case "ShowTips":
                    Utils.Log("ChannelClient tip: " + arg);
                    break;
                default:
                    Utils.Log("ChannelClient: " + method + " does nothing offline");
                    break;
            }
        }

        void Buy(string productId) {
            if (!initialized) {
                Raise(OnPurchaseFailed, "store client not started: " + productId);
                return;
            }
            if (TestPurchasesPaid)
                Raise(OnPurchaseSuccess, productId);
            else
                Raise(OnPurchaseFailed, "not paid: " + productId);
        }

        /// <summary>Looks for purchases paid but not yet delivered (OnResumePurchase); offline there are none.</summary>
        public void CheckPay() {
        }

        /// <summary>Closes the channel client.</summary>
        public void OnExit() {
            initialized = false;
        }

        void Raise(EventHandler<PurchaseResultEventArgs> handler, string message) {
            if (handler != null)
                handler(this, new PurchaseResultEventArgs(message));
        }
    }
}
