// Stand-in for GarleTraSDK's ChannelSDK.Common (a publisher's channel SDK): the arguments of its purchase events and
// a product's description.
using System;

namespace GarleTraSDK.ChannelSDK.Common {
    public class PurchaseResultEventArgs : EventArgs {
        public PurchaseResultEventArgs(string message) {
            Message = message;
        }

        public string Message { get; private set; }
    }

    /// <summary>A product as the channel lists it (price in the channel's smallest unit).</summary>
    public class ProductInfo {
        public ProductInfo(string id, string title, string description, string price) {
            Id = id;
            Title = title;
            Description = description;
            Price = price;
        }

        public string Id { get; private set; }
        public string Title { get; private set; }
        public string Description { get; private set; }
        public string Price { get; private set; }
    }
}
