/*
 * Loops a hand animation while enabled: fades the image in, shows a pointing sprite while
 * CurrentTarget sweeps across Targets, then fades out and restarts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TutorialHand : FloatingElement {
	Image img;
	TweenAlpha tweener;

	protected override void OnEnable() {
		base.OnEnable();

		img = GetComponent<Image>()
		;
		// The tween is created once and reused on later enables.
		if (tweener == null)
		{
			tweener = gameObject.AddComponent<TweenAlpha>();
			tweener.from = 0;
			tweener.to = 1;
			tweener.duration = 0.5f;
		}
		OnShow();
	}

	protected override void OnDisable() {
		base.OnDisable();
		OnHide();
	}

	protected override void OnShow()
	{
		StopCoroutine("Animate");
		if (gameObject.activeSelf) StartCoroutine("Animate");
	}
	protected override void OnHide() { StopCoroutine("Animate"); }

	IEnumerator Animate()
	{
		img.sprite = Icons.hand.GetSprite();
		CurrentTarget = 0;
		tweener.PlayForward();
		yield return new WaitForEndOfFrame();

		while (tweener.enabled)
		{
			yield return null;
		}
		img.sprite = Icons.handPoint.GetSprite();

		// With 3 targets, CurrentTarget runs from -0.1 to 2.1 at 1.5 units per second, about 1.5
		// seconds.
		for (var i = -0.1f; i <= Targets.Count-0.9f; i += Time.deltaTime * 1.5f)
		{
			CurrentTarget = i;
			yield return null;
		}
		img.sprite = Icons.hand.GetSprite();

		tweener.PlayReverse();
		while (tweener.enabled)
		{
			yield return null;
		}

		StartCoroutine("Animate");
	}

}
