using System;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// A bank bundle: its store tag (the product id), what it gives (amount of coins or gems) and its
    /// price, which the store may replace with the localized one.
    /// </summary>
    [Serializable]
    public class VirtualGood
    {
        public enum Type
        {
            Coins,
            Gems,
        }

        public string tag;
        public Type type;
        public int amount;
        /// <summary>
        /// The price as a number (in the store's currency) and as shown.
        /// </summary>
        public float _price;
        public string price;
        public string currency = "USD";
        public bool canPurchase = true;
        /// <summary>
        /// Index of the badge the bank shows on the bundle.
        /// </summary>
        public int showBanner;
        /// <summary>
        /// The page of a bundle the bank does not list (a special offer's), else null.
        /// </summary>
        private string ownPage;

        public VirtualGood(string _tag, Type _type, int _amount, float _numericPrice, int _showBanner = 0, string _page = null)
        {
            ownPage = _page;
            tag = _tag;
            type = _type;
            amount = _amount;
            this._price = _numericPrice;
            price = "$" + _numericPrice.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
            showBanner = _showBanner;
        }

        /// <summary>
        /// The id of the item the bundle gives.
        /// </summary>
        public int id
        {
            get { return type == Type.Gems ? ItemDatabase.instance.bankCurrencyId : ItemDatabase.instance.basicCurrencyId; }
        }

        /// <summary>
        /// The bank tab the bundle is listed on.
        /// </summary>
        public string page
        {
            get { return ownPage ?? (type == Type.Gems ? "gems" : "coins"); }
        }
    }
}
