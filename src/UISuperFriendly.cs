/*
 * Window for a three-step social quest chain: log in to Facebook, open the forum link, then have
 * enough friends. questStage is a static counter from 0 to 3, saved under "fbquest". Each button
 * passes its step number to FBButtonPressed, which advances the stage only when steps are taken in
 * order and shows a gem gift window whose callback adds that step's reward. Load then redraws the
 * buttons and the main-interface Facebook button.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Mimenia.SDK.Config;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;

public class UISuperFriendly : WindowBase
{
	public static UISuperFriendly instance;
	public Button CloseButton;
	/// <summary>
	/// Number of completed steps; it is static so QuestStage and QuestDone can be read without an
	/// instance, and UISuperFriendlyButton compares it with its own step.
	/// </summary>
	private static int questStage = 0;
	public static int QuestStage
	{
		get
		{
			return questStage;
		}
	}
	public static bool QuestDone
    {
        get
        {
			return questStage >= 3;
        }
    }
	[Tooltip("Квесты ФБ")]
    [SerializeField]
	FbQuest[] fbQuests;
	[System.Serializable]
	public class FbQuest
	{
		public string Tag;
		public int gemReward;
		public FbQuestParameter[] Parameters;
	}
	[System.Serializable]
	public class FbQuestParameter
	{
		public string Name;
		public int Value;
	}
	
	protected override void Awake ()
	{
		instance = this;
		onClick += FBButtonPressed;
		// Unsubscribing first means a later Awake replaces the registration for this key instead
		// of adding a second one.
		PlayerData.SerializationUnsubscribe("fbquest");
		PlayerData.SerializationSubscribe<JsonObject>("fbquest", OnSerialize, OnDeserialize);
	}
	void OnDeserialize(Player player, JsonObject jsonObject)
	{
		questStage = jsonObject.Get("questStage", 0);
	}
	JsonObject OnSerialize(Player player)
	{

		JsonObject t = new JsonObject();
		t["questStage"] = questStage;
		return t;
	}
	
	public UISuperFriendlyButton[] buttons;
	private Action<int> onClick;
	
	/// <summary>
	/// Ignores steps that are already done or taken out of order. For step 1 without a login, it
	/// starts the login and redraws through Load afterwards without advancing. Step 3 needs the
	/// friend count to reach Parameters[0].Value; otherwise it sends an app request and closes the
	/// window.
	/// </summary>
	public void FBButtonPressed(int FBType)
	{
		if (FBType > questStage)
		{
			if (FBType == 1 && questStage == 0)
			{
				if (SocialManager.facebookLoggedIn)
				{
					questStage = 1;
					Load();
					GUIManager.Instance.GetWindow<UIGemsGift>().Init(delegate() {
						// The reward is added only when the gift window invokes this callback.
						Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, fbQuests[FBType - 1].gemReward), null, Mimenia.SDK.Plugins.StatisticTag.QUEST);
					}, Player.Current.Items.Gems.id, fbQuests[FBType - 1].gemReward, GetQuestName(FBType));
				}
				else
				{
					SocialManager.FacebookLogin(Load);
				}
			}
			else if (FBType == 2 && questStage == 1)
			{
				NativeTools.OpenURL(BundleManager.forumLink);
				questStage = 2;
				GUIManager.Instance.GetWindow<UIGemsGift>().Init(delegate ()
				{
					Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, fbQuests[FBType - 1].gemReward), null, Mimenia.SDK.Plugins.StatisticTag.QUEST);
				}, Player.Current.Items.Gems.id, fbQuests[FBType - 1].gemReward, GetQuestName(FBType));
				Load();
			}
			else if (FBType == 3 && questStage == 2)
			{
				var friendsList = SocialManager.friends;
				if(friendsList.Count >= fbQuests[FBType - 1].Parameters[0].Value)
				{
					questStage = 3;
					GUIManager.Instance.GetWindow<UIGemsGift>().Init(delegate ()
					{
						Player.Current.Items.AddItem(new Item(Player.Current.Items.Gems.id, fbQuests[FBType - 1].gemReward), null, Mimenia.SDK.Plugins.StatisticTag.QUEST);
					}, Player.Current.Items.Gems.id, fbQuests[FBType - 1].gemReward, GetQuestName(FBType));
					Load();
				}
				else
				{
					SocialManager.AppRequest();
					Close();
				}
				
			}
		}
	}
	/// <summary>
	/// Localizes the step's Tag and replaces each {i} with Parameters[i].Value; for example,
	/// "Invite {0} friends" with Value 5 becomes "Invite 5 friends".
	/// </summary>
	string GetQuestName(int FBType)
	{
		if(fbQuests[FBType -1].Parameters.Length == 0)
		{
			return fbQuests[FBType - 1].Tag.Localize();
		}
		string questName = fbQuests[FBType - 1].Tag.Localize();
		for(int i = 0; i < fbQuests[FBType - 1].Parameters.Length; i++)
		{
			questName = questName.Replace("{" + i + "}", fbQuests[FBType - 1].Parameters[i].Value.ToString());
		}
		return questName;
	}
	public void Load()
	{
		UIMainInterface.MainInterface.ShowFBButton(questStage < 3);
		for (int i = 0; i < buttons.Length; i++)
			buttons[i].Init(onClick, fbQuests[i].gemReward, GetQuestName(i + 1));
	}
	public override void OnOpen()
	{
		CloseButton.onClick.AddListener(delegate() {
			Close();
        });
		Load();
		base.OnOpen();
	}
	public override void OnClose()
	{
		CloseButton.onClick.RemoveAllListeners();
		base.OnClose();
	}
}
