/*
 * Bridges the game's store and ad requests to a channel SDK client while still implementing the
 * Unity IAP listener. Start registers the static instances and resets the daily ad counters.
 * InitSDK then creates the channel store client, wires its purchase events, builds the banner,
 * interstitial and reward-video clients, and starts a delayed pending-payment check. Buy records
 * the requested bundle in buyItem, then either plays a reward video for the two ad-funded bundles
 * or sends the mapped channel id to the channel's buy call. The success paths later grant buyItem
 * through PlayerItems.purchase and clear it, and Update autosaves the current player every 20
 * seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Linq;
using Mimenia.SDK.Items;
using UnityEngine.Purchasing.Security;
using GarleTraSDK.Channel;
using GarleTraSDK.ChannelAds.Common;
using GarleTraSDK.ChannelSDK.Common;

public class IAPUnityWrapper : IAPWrapper, IStoreListener
{


   private static IStoreController m_Controller;

            private IAppleExtensions m_AppleExtensions;

               //二次验证支付
            private CrossPlatformValidator validator;

            /// <summary>
            /// Bundle id of the purchase in progress. Buy sets it, PurchaseProductResult and
            /// OnInitialized read it, and it is reset to empty after a grant. Only one id is kept,
            /// so a second Buy before the first succeeds replaces it, and the later success grants
            /// the second bundle.
            /// </summary>
            private string buyItem = string.Empty;
            /// <summary>
            /// Cached text form of the last connect time. InitialiseDay reloads it from PlayerPrefs
            /// with this same fallback, and LastConnectTime parses it.
            /// </summary>
            private string lastConnectTime = "2019/08/29";

            public ChannelClient channelControl;

            public ChannelAdsClient BannerAd;
           
            /// <summary>
            /// Callback for the reward video currently shown. ShowRewardVideoAd sets it and
            /// RewardCallBack consumes and clears it, so only the most recent request is answered.
            /// </summary>
            private Action<bool> rewardCallback;
            public static IAPUnityWrapper instance;
            
            //插屏
            public ChannelAdsClient InterstitialAd2;
            //插屏
            public ChannelAdsClient InterstitialAd5;
            //激励视频
            public ChannelAdsClient RewardVideoAd6;
            public ChannelAdsClient RewardVideoAd7;
            public ChannelAdsClient RewardVideoAd4;
            public int jinke = 0;

            /// <summary>
            /// Seconds since the last autosave, accumulated in Update.
            /// </summary>
            private float saveTiem = 0f;





            /// <summary>
            /// Unity IAP success callback: copies store prices into the matching BankBundles
            /// entries, then retries a purchase that was requested before the store was ready.
            /// </summary>
            public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
            {
                m_Controller = controller;
                m_AppleExtensions = extensions.GetExtension<IAppleExtensions>();
                m_AppleExtensions.RegisterPurchaseDeferredListener(OnDeferred);

                var allProducts = controller.products.all;

                foreach (Product item in allProducts)
                {
                    var bundle = BankBundles.getBySKU(item.definition.id);
                    // Each product has three outcomes. If it is purchasable and has a bundle, that
                    // bundle gets its localized price. If it has a bundle but is not purchasable,
                    // the bundle is marked canPurchase false. An id with no bundle is only logged.
                    if (item.availableToPurchase && bundle != null)
                    {
                        // A price at or below 0.1 or an empty price string counts as bad metadata:
                        // the bundle keeps its existing price and the product's fields are logged,
                        // joined by " - ".
                        if (item.metadata.localizedPrice > 0.1m && !String.IsNullOrEmpty(item.metadata.localizedPriceString))
                        {
                            bundle.price = item.metadata.localizedPriceString;
                            bundle.currency= item.metadata.isoCurrencyCode;
                        }
                        else
                        {
                            Debug.LogError("Strange price for " + String.Join(" - ", new String[] {
                                item.receipt,
                                item.metadata.localizedTitle,
                                item.metadata.localizedDescription,
                                item.metadata.isoCurrencyCode,
                                item.metadata.localizedPrice.ToString(),
                                item.metadata.localizedPriceString,
                            }));
                        }
                    }
                    else if (bundle != null)
                    {
                        bundle.canPurchase = false;
                    }
                    else
                    {
                        Debug.LogError("Unknown bundle [" + item.definition.id + "]");
                    }
                }
             
                // buyItem is non-empty only while a Buy is pending, so this replays it through
                // Buy, which takes the channel or ad path again.
                if (!string.IsNullOrEmpty(buyItem))
                {
                    Buy(buyItem);
                }
 
            }

            /// <summary>
            /// Records the bundle first so every later success path knows what to grant. Example: a
            /// coin_1400 bundle id maps to JB01 and is sent to the channel buy call, while a
            /// coin_400 bundle id skips the channel and plays a reward video instead.
            /// </summary>
            public override void Buy(string pBundle)
            {
                buyItem = pBundle;

                                // These two bundles are paid for by watching a reward video rather
                                // than with money. Each has its own daily counter in PlayerPrefs
                                // (IsNewDay for gems, IsNewDay1 for coins), which defaults to 5
                                // when unset.
                                if(pBundle == "gem_50.com.mimenia.farmfantasy" || pBundle == "coin_400.com.mimenia.farmfantasy")
                                {
                                    bool canShow = false;
                                    // A counter of 0 or less blocks the ad and shows a daily-limit
                                    // tip through the channel instead.
                                    if (pBundle == "gem_50.com.mimenia.farmfantasy" && PlayerPrefs.GetInt("IsNewDay",5)  <=0)
                                    {
                                        canShow = true;
                                    }
                                    if (pBundle == "coin_400.com.mimenia.farmfantasy" && PlayerPrefs.GetInt("IsNewDay1", 5) <= 0)
                                    {
                                        canShow = true;
                                    }
                                    if(canShow)
                                    {
                                        this.channelControl.Call("ShowTips", new System.Object[] { "已达到今日观看上限，请明天再来" });
                                        return;
                                    }
                                    // ShowRewardVideoAd only logs the ad id argument. The grant
                                    // runs only when the callback receives true, after the 0.1 s
                                    // wait in PurchaseProductResult.
                                    this.ShowRewardVideoAd("6",(bool _success)=> {
                                        if(_success)
                                        StartCoroutine(PurchaseProductResult());
                                    });
                                    return;
                                }
                                // All other bundles go to the channel under their channel id, and
                                // an id missing from GetProductId is sent as an empty string. The
                                // grant happens later, in the OnPurchaseSuccess handler.
                                this.channelControl.Call("buy", new System.Object[] { this.GetProductId(pBundle) });

            }

            /// <summary>
            /// Unity IAP purchase callback. On Android, iPhone and macOS players the receipt is
            /// validated, and an IAPSecurityException returns Complete without granting, which
            /// finishes the transaction so it is not delivered again. Other platforms skip
            /// validation, and a valid receipt grants the product by its store id.
            /// </summary>
            public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
            {
                if (Application.platform == RuntimePlatform.Android || Application.platform  == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
                {
                    try
                    {
                        // The loop body is empty: whether Validate throws is what decides the
                        // outcome.
                        foreach
                            (IPurchaseReceipt record in validator.Validate(e.purchasedProduct.receipt))
                        {

                        }
                    }
                    catch
                        (IAPSecurityException)
                    { return PurchaseProcessingResult.Complete; }
                }

                PlayerItems.purchase(e.purchasedProduct.definition.id);

                return PurchaseProcessingResult.Complete;
            }

            public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
            {

            }

            public void OnInitializeFailed(InitializationFailureReason error)
            {
                Debug.Log("Billing failed to initialize!");
                // Only logs the reason; no retry or fallback happens here, and reasons not listed
                // fall through silently.
                switch (error)
                {
                    case InitializationFailureReason.AppNotKnown:
                        Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                        break;
                    case InitializationFailureReason.PurchasingUnavailable:
                        // Ask the user if billing is disabled in device settings.
                        Debug.Log("Billing disabled!");
                        break;
                    case InitializationFailureReason.NoProductsAvailable:
                        // Developer configuration error; check product metadata.
                        Debug.Log("No products available for purchase!");
                        break;
                }
            }


            //初始化支付SDK

            void Start()
            {
                // Both statics must be set before any IAPWrapper.Purchase call; until then
                // Purchase logs that the store is not initialized.
                instance = this;
                IAPWrapper.Instance = this;

                // Runs before InitSDK so the daily ad counters are already reset when the first
                // Buy arrives.
                InitialiseDay();

                   // Builds a log string of all bundle ids, each followed by "--"; ids a and b
                   // give "a--b--".
                   string[] idaaa = BankBundles.assets();
                   string iiii = "";
                   foreach (string id in idaaa)
                   {
                       iiii = iiii + id + "--";
                   }
                    InitSDK();
                    Utils.Log("IAPUnityWrapperID:"+ iiii);


               // From here on, Debug.Log and Debug.LogError output through Unity's default logger
               // is suppressed, including the messages in this class.
               UnityEngine.Debug.logger.logEnabled = false;
            }

            void OnTransactionsRestored(bool success)
            {

            }

            void OnDeferred(Product item)
            {
             
            }


            #region 替换支付SDK

            /// <summary>
            /// Creates the channel store client and attaches its events before any ad client
            /// exists. Each ad client is created with its own placement string: "1" for the banner,
            /// "2" for the interstitial and "3" for the reward video.
            /// </summary>
            public  void InitSDK()
            {
                Utils.Log("IAPManager：：InitSDK");
                this.channelControl = new ChannelClient();
                this.channelControl.InitStoreClient();
                //加载监听初始化回调
                this.channelControl.OnInitializeFailed += (object sender, PurchaseResultEventArgs args) =>
                {
                    Utils.Log("初始化支付SDK失败:" + args.Message);
                };
                // 完成购买
                this.channelControl.OnPurchaseSuccess += (object sender, PurchaseResultEventArgs args) =>
                {
                    // Grants whatever buyItem holds at this moment, not the product named in the
                    // event message.
                    StartCoroutine(this.PurchaseProductResult());
                    
                    Utils.Log("购买商品成功:" + args.Message);
                };
                // 购买失败
                this.channelControl.OnPurchaseFailed += (object sender, PurchaseResultEventArgs args) =>
                {
                    Utils.Log("购买商品失败:" + args.Message);
                };
               

                // 漏单检测
                this.channelControl.OnResumePurchase +=(object sender, PurchaseResultEventArgs args) =>
                {
                    // Pending-payment recovery: the channel's message is passed as-is to
                    // PlayerItems.purchase as the item id, with no GetBuyItemId conversion.
                    StartCoroutine(this.ResymePurchase(args.Message));
                    Utils.Log("检测漏单ID:" + args.Message);
                };

                jinke = 100;
                //加入广告初始化
                   BannerAd = new GarleTraSDK.ChannelAds.Common.ChannelAdsClient();
                    BannerAd.CreateChannelAds("1");

               InterstitialAd2 = new GarleTraSDK.ChannelAds.Common.ChannelAdsClient();
               InterstitialAd2.CreateChannelAds("2");

               
                // This is the only reward-video client created, and ShowRewardVideoAd always plays
                // it, whatever ad id is passed.
                RewardVideoAd4 = new GarleTraSDK.ChannelAds.Common.ChannelAdsClient();
                //激励视频回调
                RewardVideoAd4.OnAdRewarded += (object sender, AdFailedToLoadEventArgs args) =>
                {
                    //发放奖励
                    Utils.Log("发放奖励" + 4);
                    // Reward granted: passing true lets the stored callback run.
                    RewardCallBack( true);
                };

                //激励视频关闭回调
                RewardVideoAd4.OnAdClosed += (object sender, EventArgs args) =>
                {
                   Utils.Log("关闭 RewardVideoAd广告");
                    // Closing passes false, which only clears the stored callback. If the reward
                    // event already fired, the callback has run and is null here.
                    RewardCallBack(false);
                };

                RewardVideoAd4.CreateChannelAds("3");



                // Started last because CheckPay uses channelControl and BannerAd, both assigned
                // above.
                StartCoroutine(CheckPay()); //检测漏单

            }


            /// <summary>
            /// 漏单恢复
            /// </summary>
            /// <param name="_productId">漏单的商品id</param>
            /// <returns></returns>
            public IEnumerator ResymePurchase(string _productId)
            {
                Debug.Log("执行到IAPManager::ResymePurchase");
                // The 0.1 s wait moves the grant to a later frame instead of running it inside the
                // channel event handler.
                yield return new WaitForSeconds(0.1f);
                PlayerItems.purchase(_productId);
            }

            //激励视频回调
            public void RewardCallBack(bool result)
            {
                // Runs the callback only on success and clears it either way, so a second reward
                // or close event for the same ad does nothing.
                if (result && rewardCallback != null)
                {
                    rewardCallback(result);
                }
                rewardCallback = null;
            }






                #endregion

            //购物完成回调
            public IEnumerator PurchaseProductResult()
            {
                Utils.Log("购买成功 PurchaseProductResult:" + buyItem);
                yield return new WaitForSeconds(0.1f);
                // Grants the bundle stored by Buy, then clears it so OnInitialized cannot replay a
                // purchase that was already granted.
                PlayerItems.purchase(buyItem);
                buyItem = "";
            }



            //销毁
            public  void OnExit()
            {
                // Saves the player before shutting down the channel client; the null check covers
                // an exit before InitSDK ran.
                Player.Current.Save(false, false);
                if (this.channelControl != null)
                {
                       this.channelControl.OnExit();

                    
                }
            }

            /// <summary>
            /// Static catalogue for the shop: a name, a description and a price string for each
            /// bundle id. The two ad-funded bundles carry "-1" as their price, and an unknown id
            /// returns null after logging.
            /// </summary>
            public ProductInfo GetPrice(string _id)
            {
                ProductInfo pr = null;
                if (_id == "gem_50.com.mimenia.farmfantasy")
                {
                    
                    pr = new ProductInfo(_id, "一些水晶", "水晶+50","-1");  //钱
                }
                else if (_id == "gem_130.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"一堆水晶", "水晶+130", "599");
                }
                else if (_id == "gem_275.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id, "大袋水晶", "水晶+275", "1399");
                }
                else if (_id == "gem_600.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id, "一箱水晶", "水晶+600", "2599");
                }
                else if (_id == "gem_1500.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"大箱水晶", "水晶+1500", "4599");
                }
                else if (_id == "gem_4000.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id, "水晶宝藏", "水晶+4000", "9999");
                }
                else if (_id == "coin_400.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id, "一些金币", "金币+400", "-1");
                }
                else if (_id == "coin_1400.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id, "一堆金币", "金币+1400", "399");
                }
                else if (_id == "coin_4000.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"大袋金币", "金币+4000", "999");
                }
                else if (_id == "coin_9000.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"一箱金币", "金币+9000", "1699");
                }
                else if (_id == "coin_20000.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"大箱金币", "金币+20000", "3299");
                }
                else if (_id == "coin_70000.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id, "金币宝藏", "金币+70000", "8599");
                }
                else if (_id == "offer_gem_30.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"水晶优惠", "水晶+30", "100");
                }
                else if (_id == "offer_coin_1400.com.mimenia.farmfantasy")
                {
                    pr = new ProductInfo(_id,"金币优惠", "金币+1400", "300");
                }
                else {
                    Debug.Log("不存在商品:" + _id);
                }
                Debug.Log("存在商品:" + _id);
                return pr;
            }


            #region 调节价值接口
            public void JumpLeisureSubject()
            {
                // Forwards a named call with no arguments to the channel; InitSDK must have
                // created channelControl first.
                this.channelControl.Call("jumpLeisureSubject");
            }
            #endregion


            #region 新增广告接口

            #region  插屏广告
            //显示广告
            public void ShowInterstitialAd(string _id)
            {
                // The id is only logged; the single interstitial client created in InitSDK is
                // always the one shown.
                Utils.Log("ShowInterstitialAd:" + _id);
                        if(InterstitialAd2 != null)
                        {
                            InterstitialAd2.ShowChannelAds();
                            
                        }
            }


            #endregion

            #region 激励视频广告

            //显示广告
            
            public void ShowRewardVideoAd(string _id, Action<bool> _rewardCallback)
            {
                Utils.Log("ShowRewardVideoAd:" + _id);
                // Stored before showing so the reward event, which may arrive later, can find it;
                // a new call replaces any callback still waiting.
                this.rewardCallback = _rewardCallback;
                
                
                        if (RewardVideoAd4 != null)
                        {
                            RewardVideoAd4.ShowChannelAds();
                           
                        }
               
            }
            #endregion
            #endregion



            #region 次日有效优惠礼包
            //增加次日生效功能
            public void InitialiseDay()
            {
                // Reloads the stored time, falling back to the field's default string when the key
                // is missing.
                lastConnectTime = PlayerPrefs.GetString("lastConnectTime", "2019/08/29");
                if (IsNewDay())//新的一天到来，重置免费时间次数
            {
                    // Both counters go back to 5 ad-funded purchases per bundle. The new time is
                    // written only to PlayerPrefs, so lastConnectTime keeps the old value until
                    // the next InitialiseDay.
                    SetLastConnectTime();
                    PlayerPrefs.SetInt("IsNewDay", 5);
                    PlayerPrefs.SetInt("IsNewDay1", 5);
                    Utils.Log("BuyMoneyScreenController IsNewDay");
                }

        }
            /// <summary>
            /// 设置lastConnectTime为当前时间
            /// </summary>
            public  void SetLastConnectTime()
            {
                // Saved in the current culture's default DateTime format, which LastConnectTime
                // later reads back with DateTime.TryParse.
                PlayerPrefs.SetString("lastConnectTime", DateTime.Now.ToString());
            }

            public bool IsNewDay()
            {

                DateTime now = DateTime.Now;
                // Compares calendar days, not 24-hour spans. A last time on day 365 of one year
                // and now on day 1 of the next returns true through the year check. Day 40 in the
                // same year for both returns false, and so does a last time in a later year than
                // now.
                if (now.Year > LastConnectTime.Year)
                    return true;
                else if (now.Year == LastConnectTime.Year)
                {
                    if (now.DayOfYear > LastConnectTime.DayOfYear)
                        return true;
                    else
                        return false;
                }
                return false;
            }

            public DateTime LastConnectTime
            {
                get
                {
                    DateTime lastTime = DateTime.Now;
                    // When parsing fails, TryParse sets lastTime to DateTime.MinValue, overwriting
                    // the DateTime.Now start value, so an unreadable string makes IsNewDay return
                    // true.
                    DateTime.TryParse(lastConnectTime, out lastTime);
                    return lastTime;
                }

                set
                {
                    // The setter updates only the cached string, not PlayerPrefs.
                    lastConnectTime = value.ToString();
                }
            }
            #endregion

            #region 转换商品ID为渠道ID
            //根据BankBundles定义的商品ID，转换成后台对应的ID
            public string GetProductId(string _id)
            {
               
                // Maps bundle ids to channel ids: ZS prefixes for gems and JB for coins, with the
                // two offer bundles as ZS06 and JB06. The ad-funded 50-gem and 400-coin bundles
                // have no entry because Buy never sends them to the channel.
                if (_id == "gem_130.com.mimenia.farmfantasy")
                {
                    return "ZS01";
                }
                else if (_id == "gem_275.com.mimenia.farmfantasy")
                {
                    return "ZS02";
                }
                else if (_id == "gem_600.com.mimenia.farmfantasy")
                {
                    return "ZS03";
                }
                else if (_id == "gem_1500.com.mimenia.farmfantasy")
                {
                    return "ZS04";
                }
                else if (_id == "gem_4000.com.mimenia.farmfantasy")
                {
                    return "ZS05";
                }
                else if (_id == "coin_1400.com.mimenia.farmfantasy")
                {
                    return "JB01";
                }
                else if (_id == "coin_4000.com.mimenia.farmfantasy")
                {
                    return "JB02";
                }
                else if (_id == "coin_9000.com.mimenia.farmfantasy")
                {
                    return "JB03";
                }
                else if (_id == "coin_20000.com.mimenia.farmfantasy")
                {
                    return "JB04";
                }
                else if (_id == "coin_70000.com.mimenia.farmfantasy")
                {
                    return "JB05";
                }
                else if (_id == "offer_gem_30.com.mimenia.farmfantasy")
                {
                    return "ZS06";
                }
                else if (_id == "offer_coin_1400.com.mimenia.farmfantasy")
                {
                    return "JB06";
                }
                else
                {
                    // An unknown id gives an empty string, which Buy still passes to the channel.
                    return "";
                }
            }

            /// <summary>
            /// 根据渠道ID转换回商品ID
            /// </summary>
            /// <param name="_id">渠道ID.</param>
            public string GetBuyItemId(string _id)
            {
               
                // Exact inverse of GetProductId; an unknown channel id gives an empty string.
                if (_id == "ZS01")
                {
                    return "gem_130.com.mimenia.farmfantasy";
                }
                else if (_id == "ZS02")
                {
                    return "gem_275.com.mimenia.farmfantasy";
                }
                else if (_id == "ZS03")
                {
                    return "gem_600.com.mimenia.farmfantasy";
                }
                else if (_id == "ZS04")
                {
                    return "gem_1500.com.mimenia.farmfantasy";
                }
                else if (_id == "ZS05")
                {
                    return "gem_4000.com.mimenia.farmfantasy";
                }
                else if (_id == "JB01")
                {
                    return "coin_1400.com.mimenia.farmfantasy";
                }
                else if (_id == "JB02")
                {
                    return "coin_4000.com.mimenia.farmfantasy";
                }
                else if (_id == "JB03")
                {
                    return "coin_9000.com.mimenia.farmfantasy";
                }
                else if (_id == "JB04")
                {
                    return "coin_20000.com.mimenia.farmfantasy";
                }
                else if (_id == "JB05")
                {
                    return "coin_70000.com.mimenia.farmfantasy";
                }
                else if (_id == "ZS06")
                {
                    return "offer_gem_30.com.mimenia.farmfantasy";
                }
                else if (_id == "JB06")
                {
                    return "offer_coin_1400.com.mimenia.farmfantasy";
                }
                else
                {
                    return "";
                }
            }
            #endregion



           

            /// <summary>
            /// After 1 s it asks the channel to report unfinished payments, which come back through
            /// OnResumePurchase, and 2 s later it shows the banner.
            /// </summary>
            IEnumerator CheckPay()
            {
                yield return new WaitForSeconds(1f);
                this.channelControl.CheckPay();
                yield return new WaitForSeconds(2f);
                BannerAd.ShowChannelAds();
            }
            void Update()
            {
                saveTiem += Time.deltaTime;
                // Example: at 60 frames per second the counter passes 20 after about 1200 frames,
                // then saves and restarts at 0, dropping any overshoot past 20.
                if (saveTiem - 20f >= 0f)
                {
                    saveTiem = 0f;
                    Player.Current.Save(false, false);
                }
                
            }

      


    }
