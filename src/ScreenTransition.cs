/*
 * Base for full-screen transitions: Awake caches and hides the GameObject, and StartTransition
 * shows it and runs the subclass's TransitionRoutine coroutine, which owns done and the onSwap
 * call.
 */
using UnityEngine;
using System.Collections;

public abstract class ScreenTransition : MonoBehaviour
{
	protected new GameObject gameObject;
	public bool done { get; protected set; }
	
	protected virtual void Awake()
	{
		gameObject = base.gameObject;
		gameObject.SetActive(false);
	}
	
	public void StartTransition(EventHandler onSwap)
	{
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		StopCoroutine(TransitionRoutine(onSwap));
		StartCoroutine(TransitionRoutine(onSwap));
	}

	protected abstract IEnumerator TransitionRoutine(ScreenTransition.EventHandler onSwap);

	public delegate void EventHandler();
}
