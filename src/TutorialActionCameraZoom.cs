/*
 * Sets the camera zoom to Zoom, with the same false second argument the other camera actions pass,
 * then completes.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionCameraZoom : TutorialAction
{
	public const string Name = "Camera/Zoom";

	public GameCamera.ZoomLevel Zoom = GameCamera.ZoomLevel.Normal;

	public TutorialActionCameraZoom()
	{
	}

	protected override void Begin()
	{
		GameCamera.instance.Zoom(this.Zoom, false);
		this.Complete();
	}
}
