// Stand-in for the Tapjoy SDK (namespace TapjoyUnity), offline: it is not connected, so OnConnectSuccess does not
// fire and no currency is earned; asking the balance answers OnGetCurrencyBalanceResponseFailure.
// Test-only: a test's own call Tapjoy.TestConnect(earned) connects it (OnConnectSuccess) with that much currency
// earned; asking the balance then answers OnGetCurrencyBalanceResponse with what is left unspent. Nothing else
// calls it.
using System;

namespace TapjoyUnity {
    public static class Tapjoy {
        const string Currency = "gems";

#pragma warning disable CS0067 // a failed connection, currency earned while the game runs: neither happens here
        public static event Action OnConnectFailure;
        public static event Action<string, int> OnEarnedCurrency;
#pragma warning restore CS0067
        public static event Action OnConnectSuccess;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;

        static bool connected;
        static int balance;

        public static bool IsConnected {
            get { return connected; }
        }

        /// <summary>Test-only: connects, with balance of currency earned. Not called outside the tests.</summary>
        public static void TestConnect(int earned) {
            connected = true;
            balance = earned;
            if (OnConnectSuccess != null)
                OnConnectSuccess();
        }

        public static void SetUserLevel(int userLevel) {
        }

        public static void GetCurrencyBalance() {
            if (connected) {
                if (OnGetCurrencyBalanceResponse != null)
                    OnGetCurrencyBalanceResponse(Currency, balance);
            }
            else if (OnGetCurrencyBalanceResponseFailure != null)
                OnGetCurrencyBalanceResponseFailure("Tapjoy is not connected");
        }

        /// <summary>Spends currency at Tapjoy; not connected, it spends nothing.</summary>
        public static void SpendCurrency(int amount) {
            if (connected)
                balance -= amount;
        }
    }

    /// <summary>An ad placement. Offline, a placement never has content ready.</summary>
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
            UnityEngine.Debug.Log("Tapjoy placement " + name + ": no content offline");
        }

        public void ShowContent() {
        }
    }
}
