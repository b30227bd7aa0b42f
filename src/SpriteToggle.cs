/*
 * A toggle whose Active setter stores the flag and redraws its Image. It swaps sprites when a
 * passive sprite is assigned, and otherwise dims the image to half alpha.
 */
using UnityEngine;
using UnityEngine.UI;


public class SpriteToggle : GUIItem  
{
	[SerializeField]
	private Sprite activeSprite;

	[SerializeField]
	private Sprite passiveSprite;

	[SerializeField]
	private Image image;

	/// <summary>
	/// Starts true, but the image changes only when Active is assigned, so the first look comes
	/// from the scene.
	/// </summary>
	private bool _isCheced = true;

	public bool Active
	{
		get { return _isCheced; }
		set
		{
			_isCheced = value;
			if (passiveSprite == null)
			{
				image.color = !value ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
			}
			else
			{
				image.sprite = !value ? passiveSprite : activeSprite;
			}
		}
	}
}
