/*
 * Fades a full-screen CanvasGroup to opaque, calls the swap callback once it is fully black, then
 * fades back and deactivates itself. Awake builds the alpha tweener and publishes the static
 * instance, and done turns true only after onSwap returns, so callers can wait on it.
 */
using UnityEngine;
using System.Collections;

public class BlackoutScreenTransition : ScreenTransition
{
	public static BlackoutScreenTransition instance;

	private CanvasGroup canvasGroup;
	private FloatLinearTweener alphaTweener;
	
	protected override void Awake()
	{
		base.Awake();
		instance = this;
		canvasGroup = GetComponent<CanvasGroup>();
		alphaTweener = gameObject.AddComponent<FloatLinearTweener>();
		alphaTweener.Set(0f, 0f, 1f, 2.5f, 1.5f, (value) => canvasGroup.alpha = value, null);
		alphaTweener.ResetToBeginning();
		gameObject.SetActive(false);
	}

	private void OnDestroy()
	{
		instance = null;
	}

	protected override IEnumerator TransitionRoutine(EventHandler onSwap)
	{
		done = false;
		alphaTweener.PlayForward();
		while (alphaTweener.value < 1f)
		{
			yield return null;
		}

		if (onSwap != null) onSwap();
		done = true;
		alphaTweener.PlayReverse();

		while (alphaTweener.value > 0f)
		{
			yield return null;
		}

		gameObject.SetActive(false);
	}
}
