// Stand-in for the Tapjoy SDK (namespace TapjoyUnity), offline: it is never connected, so OnConnectSuccess never
// fires and no currency is ever earned; asking the balance answers OnGetCurrencyBalanceResponseFailure.
using System;

namespace TapjoyUnity {
    public static class Tapjoy {
#pragma warning disable CS0067 // raised only by a connected SDK, which this never is
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string, int> OnEarnedCurrency;
#pragma warning restore CS0067
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;

        public static bool IsConnected {
            get { return false; }
        }

        public static void SetUserLevel(int userLevel) {
        }

        public static void GetCurrencyBalance() {
            if (OnGetCurrencyBalanceResponseFailure != null)
                OnGetCurrencyBalanceResponseFailure("Tapjoy is not connected");
        }

        /// <summary>Spends currency at Tapjoy; not connected, it spends nothing.</summary>
        public static void SpendCurrency(int amount) {
        }
    }

    /// <summary>An ad placement. Not connected, a placement never has content ready.</summary>
    public class TJPlacement {
        readonly string name;

        TJPlacement(string name) {
            this.name = name;
        }

        public static TJPlacement CreatePlacement(string placementName) {
            return new TJPlacement(placementName);
        }

        public bool IsContentReady() {
            return false;
        }

        public void RequestContent() {
            UnityEngine.Debug.Log("Tapjoy placement " + name + ": no content, not connected");
        }

        public void ShowContent() {
        }
    }
}
