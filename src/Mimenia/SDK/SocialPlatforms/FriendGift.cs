/*
 * Holds one gift from a friend as read from a Firebase Realtime Database snapshot: Update copies
 * the entity, sender, date and state children and, when an items child exists, passes its raw JSON
 * to LoadItems.
 */
using Firebase.Database;

using System;

namespace Mimenia.SDK.SocialPlatforms
{
    public class FriendGift
    {
        public string Id { get; set; }

        public RequestState State { get; set; }

        public string Sender { get; set; }

        public long Date { get; set; }

        public Items.Item[] Items { get; set; }

        public FriendGift()
        {
        }

        public void Update(DataSnapshot snp)
        {
            if (snp != null)
            {
                Id = snp.Child("entity").Value.ToString();
                Sender = snp.Child("sender").Value.ToString();
                Date = Convert.ToInt64(snp.Child("date").Value);
                var state = snp.Child("state").Value.ToString();
                // The state child is compared as text: "1" becomes Request, "2" becomes Sent, and
                // any other value becomes None.
                switch (state)
                {
                    case "1":
                        State = RequestState.Request;
                        break;
                    case "2":
                        State = RequestState.Sent;
                        break;
                    default:
                        State = RequestState.None;
                        break;
                }

                // Without an items child, the previous Items array is kept.
                if (snp.HasChild("items"))
                {
                    var data = snp.Child("items").GetRawJsonValue();
                    LoadItems(data);
                }
            }
        }

        public void LoadItems(string pData)
        {
            JsonArray itemsData = JsonArray.FromJson(pData);
            Items = new Items.Item[itemsData.Count];
            var i = 0;
            foreach (JsonObject itemData in itemsData)
            {
                // Missing fields fall back to id -1 and count 0.
                Items[i] = new Items.Item(JSONHelper.Get<int>(itemData, "i", -1), JSONHelper.Get<int>(itemData, "c", 0));
                i++;
            }
        }
    }
}
