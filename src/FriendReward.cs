using Mimenia.SDK.SocialPlatforms;

/// <summary>
/// Tells whether a friend has something for the player to collect: a request of theirs that is
/// still open.
/// </summary>
public class FriendReward
{
    private static FriendReward instance;

    public static FriendReward Instance
    {
        get
        {
            if (instance == null)
                instance = new FriendReward();
            return instance;
        }
    }

    public bool CanCollectReward(string _fbId)
    {
        SocialManager.SocialData friend = SocialManager.friends.Find(_f => _f.FaceBookID == _fbId);
        if (friend == null)
            return false;
        return friend.FindGift(_g => _g.State == RequestState.Request) != null;
    }
}
