/*
 * Shows one order requirement as available/required counts, colored good or bad. When enough is
 * held, it plays a check-mark scale tween.
 */
using UnityEngine;

public class UIOrderTaskItem : ClickableItemPrefab
{
	[SerializeField]
	private TweenScale checkMarkScaleTweener;

	private void Awake()
	{
		checkMarkScaleTweener.duration = 0.4f;
		checkMarkScaleTweener.method = UITweener.Method.Linear;
	}

	public void Set(int index, int id, int availableAmount, int requiredAmount, Sprite icon)
	{
		bool enough = availableAmount >= requiredAmount;
		myId = id;
		image.sprite = icon;
		countText.text = $"{availableAmount}/{requiredAmount}";
		countText.color = ((!enough) ? GUIItem.BadColor : GUIItem.GoodColor);
		checkMarkScaleTweener.gameObject.SetActive(enough);
		if (enough)
		{
			// The delay staggers rows: index 0 starts at 0.15 s and index 2 at 0.35 s.
			checkMarkScaleTweener.delay = 0.15f + (float)index * 0.1f;
			checkMarkScaleTweener.ResetToBeginning();
			checkMarkScaleTweener.PlayForward();
		}
		showHint = true;
	}
}
