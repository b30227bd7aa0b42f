/*
 * Points the camera at the owner's targets. With entity targets it follows the first one, or shows
 * the mean of the first one's (or, with ShowAll, every one's) view position plus map-object centre
 * offset; otherwise it uses the first UI target unless that is a RectTransform. Zoom is then
 * applied, and the action always completes at once.
 */
using Mimenia.SDK.Entities;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionCameraMove : TutorialAction
{
	public const string Name = "Camera/Move";

	public const string Description = "Двигает камеру к цели.";

	public bool Follow;

	public bool ShowAll;

	public GameCamera.ZoomLevel Zoom = GameCamera.ZoomLevel.Normal;

	public TutorialActionCameraMove()
	{
	}

	protected override void Begin()
	{
		if (this.Owner.Targets.Count > 0)
		{
			if (!this.Follow)
			{
				Vector3 center = Vector3.zero;
				int count = (!this.ShowAll ? 1 : this.Owner.Targets.Count);
				for (int i = 0; i < count; i++)
				{
					EntityBase item = this.Owner.Targets[i];
					ComponentMapObjectData data = item.GetData<ComponentMapObjectData>();
					MapObject mapObject = (data == null ? null : data.mapObject);
					Vector3 viewObjectWorldPosition = item.ViewObjectWorldPosition;
					Vector3 centerOffset = (!(mapObject != null) ? Vector3.zero : GameCamera.instance.GetCenterOffset(mapObject));
					center = center + (viewObjectWorldPosition + centerOffset);
				}
				// Example: ShowAll with targets at x = 0, 3 and 6 and no offsets gives x = 3.
				center = center / (float)count;
				GameCamera.instance.Show(center, null, 0f);
			}
			else
			{
				GameCamera.instance.Follow(this.Owner.Targets[0].ViewObjectTransform);
			}
			GameCamera.instance.Zoom(this.Zoom, false);
			this.Complete();
		}
		else if (this.Owner.UITargets.Count <= 0 || this.Owner.UITargets[0].transform is RectTransform)
		{
			this.Complete();
		}
		else
		{
			if (!this.Follow)
			{
				GameCamera.instance.Show(this.Owner.UITargets[0].transform.position, null, 0f);
			}
			else
			{
				GameCamera.instance.Follow(this.Owner.UITargets[0].transform);
			}
			GameCamera.instance.Zoom(this.Zoom, false);
			this.Complete();
		}
	}
}
