/*
 * Shows a language code as a button with an active and a passive look. Init writes the same code
 * into both labels, and SetActive picks which label and decorations are visible.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageToggleButton : MonoBehaviour
{
	[SerializeField]
	private Text activeText;

	[SerializeField]
	private Text passiveText;

	[SerializeField]
	private Image decorImageLeft;

	[SerializeField]
	private Image decorImageRight;

	public void Init(string langCode)
	{
		activeText.text = langCode;
		passiveText.text = langCode;
	}

	/// <summary>
	/// True shows both decor images and the active label and hides the passive one. False does the
	/// reverse, so only one label is enabled after any call.
	/// </summary>
	public void SetActive(bool active)
	{
		if (active)
		{
			decorImageLeft.enabled = true;
			decorImageRight.enabled = true;
			passiveText.enabled = false;
			activeText.enabled = true;
		}
		else
		{
			decorImageLeft.enabled = false;
			decorImageRight.enabled = false;
			activeText.enabled = false;
			passiveText.enabled = true;
		}
	}
}
