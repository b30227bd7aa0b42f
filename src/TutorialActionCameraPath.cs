/*
 * Flies the camera along a smooth curve through the serialized points. A coroutine samples
 * iTween.Interp at a progress that grows by deltaTime over the summed element times and completes
 * once it reaches 1; End stops it early.
 */
using System;
using System.Collections;
using UnityEngine;
using Mimenia.SDK.Tutorial;

public class TutorialActionCameraPath : TutorialAction
{
	public const string Name = "Camera/Path";

	[SerializeField]
	private TutorialActionCameraPath.PathElement[] path = new TutorialActionCameraPath.PathElement[0];

	public TutorialActionCameraPath()
	{
	}

	protected override void Begin()
	{
		// An empty path completes at once, avoiding a zero total time.
		if (this.path.Length == 0)
		{
			this.Complete();
			return;
		}
		base.StartCoroutine(this.PathRoutine());
	}

	protected override void End()
	{
		base.StopAllCoroutines();
	}

	private IEnumerator PathRoutine()
	{
		float totalTime = 0f;
		Vector3[] points = new Vector3[this.path.Length];
		for (int i = points.Length - 1; i >= 0; i--)
		{
			points[i] = this.path[i].Position;
			totalTime = totalTime + this.path[i].Time;
		}
		points = iTween.PreparePath(points);
		// Times of 1 and 2 give 3 s and a speed of 1/3 per second; progress is uniform along the
		// curve, so each Time only adds to the total.
		float speed = 1f / totalTime;
		float progress = 0f;
		while (progress < 1f)
		{
			GameCamera.instance.ShowInstant(iTween.Interp(points, progress));
			progress = progress + (Time.deltaTime * speed);
			yield return null;
		}
		this.Complete();
	}

    [Serializable]
	private class PathElement
	{
		[VectorPositioner]
		public Vector3 Position;

		public float Time = 1f;

		public PathElement()
		{
		}
	}
}
