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

    protected override void Awake()
    {
        base.Awake();
        JamesTexture = jamesTexture;
    }

    public override void OnOpen()
    {
        base.OnOpen();
        friendsList.Clear();
        for (int i = 0; i < SocialManager.friends.Count; i++)
            ((FriendsIcon)friendsList.getElement(i)).Init(SocialManager.friends[i]);
    }
}
