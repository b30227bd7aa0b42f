// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the answers of its calls, the access token of the logged-in
// user, and the platform implementation's type.
using System.Collections.Generic;

namespace Facebook.Unity {
    /// <summary>An answer: Error is null on success; RawResult is the answer's JSON.</summary>
    public interface IResult {
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult {
    }

    public interface IGraphResult : IResult {
    }

    public interface IShareResult : IResult {
    }

    public interface IAppRequestResult : IResult {
    }

    public class AccessToken {
        internal AccessToken(string userId, string tokenString, IEnumerable<string> permissions) {
            UserId = userId;
            TokenString = tokenString;
            Permissions = permissions;
        }

        /// <summary>The token of the logged-in user, or null.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
        public string TokenString { get; private set; }
        /// <summary>The permissions granted at login: the read permissions asked for.</summary>
        public IEnumerable<string> Permissions { get; private set; }
    }

    /// <summary>A platform's implementation of the SDK.</summary>
    public interface IFacebook {
    }
}

namespace Facebook.Unity.Mobile.Android {
    /// <summary>The Android implementation of the SDK, which this host never has.</summary>
    public class AndroidFacebook : IFacebook {
        /// <summary>The app's signing key hash that Facebook checks on Android.</summary>
        public string KeyHash { get; private set; }
    }
}
