using UnityEngine;

namespace Mimenia.SDK.Tools
{
    /// <summary>
    /// What the phone's native side tells the game: the device and installer ids, and whether the
    /// copy was installed from the store.
    /// </summary>
    public static class NativeTools
    {
        private const string StoreInstaller = "com.android.vending";

        /// <summary>
        /// The device's unique id.
        /// </summary>
        public static string IMEI
        {
            get { return SystemInfo.deviceUniqueIdentifier; }
        }

        /// <summary>
        /// The package that installed the game; empty when it was not installed by a store, as
        /// here.
        /// </summary>
        public static string InstallerId
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The advertising id; empty, as no advertising service runs here.
        /// </summary>
        public static string AdvertisingID
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// True only for a copy installed from the store.
        /// </summary>
        public static bool isLegal
        {
            get { return InstallerId == StoreInstaller; }
        }

        /// <summary>
        /// Opening a page is left to the phone; here it is only logged.
        /// </summary>
        public static void OpenURL(string _url)
        {
            Debug.Log("OpenURL: " + _url);
        }
    }
}
