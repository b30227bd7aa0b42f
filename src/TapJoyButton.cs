/*
 * Button that opens Tapjoy offers after its base pointer-up handling runs.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Mimenia.SDK.Plugins;

public class TapJoyButton : EnhancedButton
{
	public override void OnPointerUp (PointerEventData eventData)
	{
		base.OnPointerUp ( eventData );
		TapjoyMimenia.ShowOffers();
	}
}
