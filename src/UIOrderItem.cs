/*
 * One order row. Set shows the active or inactive fold depending on whether the quest's time has
 * run out; when it has, Set also shows the ready check mark and fills the reward list. A click
 * reports the row's index to the orders window, and other calls play the row animation or toggle
 * the background.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Quests;

using UnityEngine;
using UnityEngine.EventSystems;

public class UIOrderItem : GUIItem, IPointerClickHandler, IEventSystemHandler
{
	[SerializeField]
	private GameObject activeFold;

	[SerializeField]
	private GameObject inactiveFold;

	[SerializeField]
	private GameObject checkMark;

	[SerializeField]
	private GUIList rewardList;

	[SerializeField]
	private Animation anim;

	[SerializeField]
	private SpriteToggle bg;

	public void Set(QuestInfo quest, string title = "")
	{
        // A null quest counts as not timed up, so only the inactive fold shows and the quest is
        // never read.
        bool timeUp = quest != null && quest.time <= 0;
        activeFold.SetActive(timeUp);
        inactiveFold.SetActive(!timeUp);
		if (timeUp)
		{

            checkMark.SetActive(quest.ready);
            rewardList.Clear();
            int shown = 0;
			foreach (QuestReward reward in quest.rewards)
			{
				// Rewards marked Hidden or above are skipped. shown moves forward only for rewards
				// that are shown, so the list has no gaps.
				if (reward.visibility < QuestRewardVisibility.Hidden)
				{
					ItemPrefab itemPrefab = (ItemPrefab)rewardList.getElement(shown++, true);
					itemPrefab.Init(reward.itemID, reward.itemCount.ToString());
				}
			}
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		UIOrdersInterface.Instance.SelectOrder(index);
	}

	public void SetAnimation(bool active)
	{
		anim.Play((!active) ? "OrderNormal" : "OrderActive");
	}

	public void RefrshBg(bool active)
	{
		bg.Active = active;
	}
}
