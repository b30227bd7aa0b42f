using System;

using UnityEngine.EventSystems;

public class DropPanelItem : ItemPrefab, IPointerClickHandler, IEventSystemHandler
{
	private Action onClick;

	/// <summary>
	/// Becoming active again is what makes the item visible, because PlayAnimation only toggles the
	/// GameObject.
	/// </summary>
	private void OnEnable()
	{
		PlayAnimation(active: true);
	}

	private void OnDisable()
	{
		// Drops the click callback when hidden, so a reused pooled item cannot fire an earlier
		// job's collect.
		onClick = null;
	}

	public void Init(int id, int count, Action click)
	{
		onClick = click;
		// A count of zero or less shows no label; otherwise the label reads like "x3".
		Init(id, (count > 0) ? ("x" + count) : string.Empty);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Action click = onClick;
		// Hides the item before the click runs, so the same item cannot be clicked twice.
		PlayAnimation(active: false);
		click.Execute();
	}

	private void PlayAnimation(bool active)
	{
		base.gameObject.SetActive(active);
	}
}
