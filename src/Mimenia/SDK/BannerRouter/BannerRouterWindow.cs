/*
 * Shows one banner chosen by weighted random from BannerRouter's list, reports the show event, and
 * hands the file to its button. Closing the window removes UpdateBanners from the router's Updated
 * event.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouterWindow : WindowBase
    {
        protected List<LoadedFile> banners;
        public BannerButton bannerButton;
        protected LoadedFile myFile;

        public int maxBannersCount = 6;

        protected override void Awake( )
        {
            base.Awake( );
        }

        /// <summary>
        /// Weighted pick using each file's PERCENT value. With weights 10, 30 and 60, the sum is
        /// 100. A roll of 25 passes 10, reaches 40 on the second file and returns it. An empty list
        /// gives null.
        /// </summary>
        private LoadedFile RandomFile
        {
            get
            {
                int summ = 0;
                foreach (var item in banners)
                {
                    summ += item.GetIntValue(FileParam.PERCENT);
                }
                int rand = Random.Range(0, summ);
                int currSumm = 0;
                LoadedFile lastFile = null;
                foreach (var item in banners)
                {
                    int newSum = item.GetIntValue(FileParam.PERCENT);
                    // Tracks the heaviest file seen, which is the result if the loop ends without
                    // returning.
                    if (lastFile == null || newSum > lastFile.GetIntValue(FileParam.PERCENT))
                        lastFile = item;
                    currSumm += newSum;
                    if (currSumm >= rand)
                        return item;
                }
                return lastFile;
            }
        }

        protected void UpdateBanners(bool hasNew)
        {
            banners = BannerRouter.banners;
            if (banners == null)
                return;
            myFile = RandomFile;
            if (myFile == null)
                return;
            // Reports the show with the chosen banner's checksum before the button is set up.
            BannerRouter.SetEvent(RouterEvent.SHOWB, myFile.check);
            bannerButton.init(myFile);
        }

        public override void OnClose( )
        {
            base.OnClose( );
            BannerRouter.Updated -= UpdateBanners;
        }
    }
}
