/*
 * Fills one daily-reward cell with the reward count, a localized day label, a current-day marker
 * and a background whose state depends on the day's position relative to currentDay.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Items;
using Mimenia.SDK;

public class DayItemPrefab : ItemPrefab
{
    [SerializeField]
    Image currentDayImage;

	[SerializeField]
	SpriteToggle bg;

	[SerializeField]
	Text dayText;

    [SerializeField]
    GameObject activePanel;
	
	public void Init(Item bonus, int day, int currentDay, bool enabledBg = false)
	{
        countText.text = bonus.Count.ToString();
        // day is zero-based, so day 0 is shown as day 1.
        dayText.text = string.Format(Language.Get("daily_day"), day + 1);

        if (currentDayImage != null)
            currentDayImage.enabled = day == currentDay;

		if(bg != null)
		{
			// With enabledBg the background is shown only for future days; otherwise its Active
			// state marks every day up to and including currentDay.
			if(enabledBg)
				bg.enabled = day > currentDay;
			else
				bg.Active = day <= currentDay;
		}	
	}
}
