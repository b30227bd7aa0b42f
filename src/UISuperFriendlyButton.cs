/*
 * Draws one quest step button. While QuestStage is below FBType, it shows the reward and forwards
 * clicks with FBType; otherwise it shows the done flag and has no listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Mimenia.SDK.Config;
using Mimenia.SDK;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.GUI;

public class UISuperFriendlyButton : MonoBehaviour
{
	public Text buttonText;
	[SerializeField]
	private Text reward;
	public Image doneFlag;
	public Button button;
	public int FBType;
	public void Init(Action<int> onClick, int gemReward, string fbName)
	{
		buttonText.text = fbName;
		
		// Clears earlier listeners, since Init runs on every Load.
		button.onClick.RemoveAllListeners(); 
		if (UISuperFriendly.QuestStage < FBType)
		{
			doneFlag.gameObject.SetActive(false);
			button.onClick.AddListener(delegate {
				onClick(FBType);
			});
			reward.transform.parent.gameObject.SetActive(true);
			reward.text = gemReward.ToString();
		}
		else
		{
			reward.transform.parent.gameObject.SetActive(false);
			doneFlag.gameObject.SetActive(true);
		}
	}
}
