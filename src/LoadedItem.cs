using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a loaded item's sprite on a SpriteRenderer, not a UI Image.
/// </summary>
public class LoadedItem : MonoBehaviour
{
	[SerializeField]
	SpriteRenderer   image;

	/// <summary>
	/// The quest task the item was loaded for.
	/// </summary>
	[System.NonSerialized] public Mimenia.SDK.Quests.QuestTask questTask;

	public void Init(Sprite item)
	{
		image.sprite = item;
	}
}
