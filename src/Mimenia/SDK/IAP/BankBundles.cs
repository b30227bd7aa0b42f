using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// The bank's catalogue and the record of what this device bought (kept in PlayerPrefs).
    /// </summary>
    public static class BankBundles
    {
        private const string BuysKey = "bank_buys";
        private const char Separator = ',';

        public static readonly List<VirtualGood> list = new List<VirtualGood>
        {
            new VirtualGood(Tag("gem_130"), VirtualGood.Type.Gems, 130, 1.99f),
            new VirtualGood(Tag("gem_275"), VirtualGood.Type.Gems, 275, 3.99f),
            new VirtualGood(Tag("gem_600"), VirtualGood.Type.Gems, 600, 7.99f, 1),
            new VirtualGood(Tag("gem_1500"), VirtualGood.Type.Gems, 1500, 17.99f),
            new VirtualGood(Tag("gem_4000"), VirtualGood.Type.Gems, 4000, 39.99f, 2),
            new VirtualGood(Tag("coin_1400"), VirtualGood.Type.Coins, 1400, 1.99f),
            new VirtualGood(Tag("coin_4000"), VirtualGood.Type.Coins, 4000, 4.99f),
            new VirtualGood(Tag("coin_9000"), VirtualGood.Type.Coins, 9000, 9.99f, 1),
            new VirtualGood(Tag("coin_20000"), VirtualGood.Type.Coins, 20000, 19.99f),
            new VirtualGood(Tag("coin_70000"), VirtualGood.Type.Coins, 70000, 49.99f, 2),
            // Special offers: sold only through the offer window, at a discount on the bundle of the same amount.
            new VirtualGood(Tag("offer_gem_600"), VirtualGood.Type.Gems, 600, 2.99f, 0, "offers"),
            new VirtualGood(Tag("offer_coin_9000"), VirtualGood.Type.Coins, 9000, 3.99f, 0, "offers"),
        };

        /// <summary>
        /// A bundle's store tag: its name and the app's identifier.
        /// </summary>
        private static string Tag(string _name)
        {
            return _name + "." + CurrentBundle.identifier;
        }

        /// <summary>
        /// The bundle sold under this store product id, or null.
        /// </summary>
        public static VirtualGood getBySKU(string _sku)
        {
            return list.Find(_good => _good.tag == _sku);
        }

        public static VirtualGood getByTag(string _tag)
        {
            return list.Find(_good => _good.tag == _tag);
        }

        /// <summary>
        /// The product ids of all bundles, for the store.
        /// </summary>
        public static string[] assets()
        {
            return list.ConvertAll(_good => _good.tag).ToArray();
        }

        /// <summary>
        /// Records a purchase.
        /// </summary>
        public static void AddBuy(string _sku)
        {
            string buys = Buyed();
            PlayerPrefs.SetString(BuysKey, string.IsNullOrEmpty(buys) ? _sku : buys + Separator + _sku);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The product ids bought so far, comma separated; empty when nothing was bought.
        /// </summary>
        public static string Buyed()
        {
            return PlayerPrefs.GetString(BuysKey, string.Empty);
        }

        /// <summary>
        /// The money spent so far (sum of the bought bundles' prices, rounded).
        /// </summary>
        public static int BuySum
        {
            get
            {
                float sum = 0f;
                foreach (string sku in Buyed().Split(Separator))
                {
                    VirtualGood good = getBySKU(sku);
                    if (good != null)
                        sum += good._price;
                }
                return Mathf.RoundToInt(sum);
            }
        }
    }
}
