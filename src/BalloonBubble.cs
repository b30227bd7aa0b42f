/*
 * A bubble that shows one of three sprites at random and rises steadily in local space from the
 * point where Reset is called until StopBaloon stops it. Reset and StopBaloon share one coroutine
 * handle, so only one climb runs at a time.
 */
using Mimenia.SDK;
using System.Collections;
using UnityEngine;

public class BalloonBubble : Bubble 
{

	public SpriteRenderer image;
	/// <summary>
	/// Reset picks index 0 to 2 with Random.Range, so this array needs three entries.
	/// </summary>
	public Sprite[] sprite = new Sprite[3];

	Coroutine moveRoutine;

	/// <summary>
	/// Runs without end and starts from zero each time, so each call to Reset snaps the bubble back
	/// to its parent's origin. Y grows by 3 units per second of frame time, and x and z stay at 0.
	/// </summary>
	IEnumerator MoveUp ()
	{
		Transform trans = transform;
		for (Vector3 curPos = Vector3.zero;; ) {
			curPos.x = 0;
			curPos.z = 0;
			curPos.y += 3*Time.deltaTime;
			trans.localPosition = curPos;
			yield return null;
		}
	}


	public void Reset()
	{
		image.sprite = sprite[Random.Range(0,3)];
		// Stops any climb already running so that two coroutines never write the position at once.
		if (moveRoutine != null)
			StopCoroutine( moveRoutine );
		moveRoutine = StartCoroutine( MoveUp( ) );
	}

	public void StopBaloon()
	{
		if (moveRoutine != null)
			StopCoroutine( moveRoutine );
		moveRoutine = null;
		// Destroys only this component. The GameObject keeps the position it reached.
		Destroy( this );
	}
}
