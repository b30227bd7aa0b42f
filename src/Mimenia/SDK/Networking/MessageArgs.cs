using System.Collections.Generic;

namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// The fields of a request to the game server.
    /// </summary>
    public class MessageArgs : Dictionary<StoreParamName, string>
    {
    }
}
