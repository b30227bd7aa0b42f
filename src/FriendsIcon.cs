/*
 * Shows one friend as an icon with their name, photo, a status-dependent highlight mode and an
 * optional request counter. Init stores the friend, sets the picture and wires the invite button.
 * RefreshStatus works out the visual state from the friend's save status and reward state. It runs
 * at the end of Init, after every button press, and on each static "gifts" friend update for this
 * same friend. The subscription to that static event lasts from Awake to OnDestroy.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.SocialPlatforms;
using UnityEngine;
using UnityEngine.UI;

public class FriendsIcon : GUIItem
{
    [SerializeField]
    protected Text name;
    
    [SerializeField]
    protected RawImage image;
    
    [SerializeField]
    protected Button inviteButton;

    [SerializeField]
    protected EntityModeSwitcher modeSwitcher;

    [SerializeField]
    private GameObject countPanel;

    [SerializeField]
    private Text countText;

    /// <summary>
    /// Set by Init and read by RefreshStatus and both handlers, so Init has to run before the icon
    /// can show or react to anything.
    /// </summary>
    SocialManager.SocialData myFriend;

    void Awake()
    {
        SocialManager.SocialData.OnGlobalFriendUpdated += OnFriendUpdated;
    }

    void OnDestroy()
    {
        SocialManager.SocialData.OnGlobalFriendUpdated -= OnFriendUpdated;
    }

    public void Init(SocialManager.SocialData friend)
    {
        myFriend = friend;
        // Bot friends get a fixed texture from UIFriendsInterface. Other friends get their photo
        // assigned in the callback passed to LoadIcon.
        if (myFriend.isBot)
        {
            image.texture = UIFriendsInterface.JamesTexture;
        }
        else
        {
            SocialManager.instance.LoadIcon(friend, photo => image.texture = photo);
        }
        
        name.text = friend.name;
        RefreshStatus();
        
        // Clearing the listeners first lets a reused icon be initialised again without stacking
        // handlers; otherwise one click would run once per earlier Init.
        inviteButton.onClick.RemoveAllListeners();
        // The status is read when the button is clicked, not when Init runs. Available loads the
        // friend's save. Unknown and Unavailable show a floating "friendUnavailable" text.
        // WaitingForResponse shows "friendLoading". Any other status only refreshes.
        inviteButton.onClick.AddListener(() =>
        {
            if (myFriend.Status == SocialManager.SocialData.SaveStatus.Available)
            {
                Players.LoadFriend(myFriend);
            }
            else if (myFriend.Status == SocialManager.SocialData.SaveStatus.Unknown ||
                     myFriend.Status == SocialManager.SocialData.SaveStatus.Unavailable)
            {
                SoaringText.instance.Init(Language.Get("friendUnavailable")
                );
            }
            else if (myFriend.Status == SocialManager.SocialData.SaveStatus.WaitingForResponse)
            {
                SoaringText.instance.Init(Language.Get("friendLoading"));
            }
            RefreshStatus();
        });
    }

    /// <summary>
    /// Filled lazily from FriendReward.Instance; while that stays null, each access tries again.
    /// </summary>
    static FriendReward _rewards;
    static FriendReward rewards
    {
        get
        {
            if (_rewards != null)
                return _rewards;
            
            _rewards = FriendReward.Instance;
            return _rewards;
        }
    }

    private void RefreshStatus()
    {
        var status = myFriend.Status;

        // While this friend is the active or loading player and not yet loaded, the icon shows as
        // waiting whatever the stored status is.
        if (Players.ActiveOrLoading.UserId == myFriend.FaceBookID && !Players.ActiveOrLoading.Loaded)
        {
            status = SocialManager.SocialData.SaveStatus.WaitingForResponse;
        }
        
        // Only Available friends keep a full-colour photo; every other status uses the grayscale
        // material.
        image.material = status == SocialManager.SocialData.SaveStatus.Available ? null : Materials.Get(MaterialType.Grayscale);

        switch (status)
        {
            case SocialManager.SocialData.SaveStatus.WaitingForResponse:
                modeSwitcher.Mode = (int) EntityModeSwitcher.MODE.LOADING;
                break;
            case SocialManager.SocialData.SaveStatus.Available:
                // Available friends are highlighted only when a reward from them can be collected.
                modeSwitcher.Mode = rewards.CanCollectReward(myFriend.FaceBookID)
                    ? (int) EntityModeSwitcher.MODE.IMPORTANT
                    : (int) EntityModeSwitcher.MODE.NONE;
                break;
            default:
                modeSwitcher.Mode = (int) EntityModeSwitcher.MODE.NONE;
                break;            
        }
        
        // The counter panel is optional. With reqCount 3 the panel shows "3"; with 0 it is hidden,
        // but the text is still set to "0".
        if (countPanel != null)
        {
            countPanel.gameObject.SetActive(myFriend != null && myFriend.reqCount > 0);
            if (myFriend != null)
            {
                countText.text = myFriend.reqCount.ToString();
            }
        }
    }

    private void OnFriendUpdated(
        SocialManager.SocialData _socialData,
        string pKey,
        ChangeState _state
    )
    {
        // Ignores updates for any key other than "gifts" and updates about other friends.
        if (!"gifts".Equals(pKey) || _socialData == null || !_socialData.Equals(myFriend))
            return;

        RefreshStatus();
    }
}
