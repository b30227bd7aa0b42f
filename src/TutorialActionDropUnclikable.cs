/*
 * Drops null entity targets and those whose ComponentMapObjectData is missing or not clickable. It
 * walks backwards so RemoveAt leaves unvisited indices in place, then updates camera restrictions
 * and completes.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionDropUnclikable : TutorialAction
{
	public const string Name = "Targets/DropUnclickable";

	public TutorialActionDropUnclikable()
	{
	}

	protected override void Begin()
	{
		for (int i = this.Owner.Targets.Count - 1; i >= 0; i--)
		{
			ComponentMapObjectData data = this.Owner.Targets[i] == null ? null : this.Owner.Targets[i].GetData<ComponentMapObjectData>();
			if (data == null || !data.IsClickable)
			{
				this.Owner.Targets.RemoveAt(i);
			}
		}
		GameCamera.UpdateRestrictions();
		this.Complete();
	}
}
