using System.Collections.Generic;
using Firebase.Database;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;

/// <summary>
/// The list of friends, one FriendsIcon each; a friend's icon visits their town.
/// </summary>
public class UIFriendsInterface : WindowBase
{
    /// <summary>
    /// The picture of the bot friend, who has no photo of their own.
    /// </summary>
    public static Texture JamesTexture;

    [SerializeField] private Texture jamesTexture;
    [SerializeField] private GUIList friendsList;

    private readonly HashSet<SocialManager.SocialData> attached = new HashSet<SocialManager.SocialData>();

    protected override void Awake()
    {
        base.Awake();
        JamesTexture = jamesTexture;
        SocialManager.OnFriendsLoaded += AttachFriends;
    }

    private void OnDestroy()
    {
        SocialManager.OnFriendsLoaded -= AttachFriends;
    }

    /// <summary>
    /// Each friend's node in the database (by their Facebook id) brings their level, gifts and likes from
    /// the first time the friend is known.
    /// </summary>
    private void AttachFriends(List<SocialManager.SocialData> _friends)
    {
        foreach (SocialManager.SocialData friend in _friends)
        {
            if (!attached.Add(friend))
                continue;
            DatabaseReference node = FirebaseDatabase.DefaultInstance.GetReference(friend.FaceBookID);
            node.ChildAdded += friend.FriendAdded;
            node.ChildChanged += friend.FriendChanges;
            node.ChildRemoved += friend.FriendRemoved;
        }
    }

    public override void OnOpen()
    {
        base.OnOpen();
        friendsList.Clear();
        for (int i = 0; i < SocialManager.friends.Count; i++)
            ((FriendsIcon)friendsList.getElement(i)).Init(SocialManager.friends[i]);
    }
}
