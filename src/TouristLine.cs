/*
 * Holds serialized references for one tourist row: name and status text, an avatar, and two task
 * images, each with a status image; Init does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class TouristLine : MonoBehaviour
{
	[SerializeField]
	private Text touristName;

	[SerializeField]
	private Text touristStatus;

	[SerializeField]
	private Image touristAvatar;

	[SerializeField]
	private Image touristTaskFirst;

	[SerializeField]
	private Image touristTaskFirstStatus;

	[SerializeField]
	private Image touristTaskSecond;

	[SerializeField]
	private Image touristTaskSecondStatus;

	public void Init()
	{
	}
}
