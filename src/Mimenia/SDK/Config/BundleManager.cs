using UnityEngine;

namespace Mimenia.SDK.Config
{
    /// <summary>
    /// Per-build settings: the platform the game runs on and the studio's links.
    /// </summary>
    public static class BundleManager
    {
        public const string forumLink = "http://studio.example/forum";
        public const string PostImage = "http://studio.example/post.png";
        public const string eMail = "support@studio.example";

        public static RuntimePlatform platform
        {
            get { return Application.platform; }
        }
    }
}
