/*
 * A subcategory header showing an icon and next/previous buttons; the buttons forward clicks to
 * the callbacks supplied by Init.
 */
using UnityEngine;
using UnityEngine.UI;

using System;

public class ShopSubCategoryItem : MonoBehaviour 
{
	[SerializeField]
	private Button next;
	[SerializeField]
	private Button prev;
	[SerializeField]
	private Image image;
	[SerializeField]
	private Image mask;
	
	private Action onClickNext;
	private Action onClickPrev;
	
	#region Properties
	public Button Next
	{
		get { return next; }
	}
	
	public Button Prev
	{
		get { return prev; }
	}
	#endregion
	
	#region Unity's methods
	/// <summary>
	/// Listeners are added on every enable and all of them are removed on disable, so repeated
	/// toggling does not stack handlers.
	/// </summary>
	void OnEnable()
	{
		next.onClick.AddListener(OnClickNext);
		prev.onClick.AddListener(OnClickPrev);
	}
	
	void OnDisable()
	{
		next.onClick.RemoveAllListeners();
		prev.onClick.RemoveAllListeners();
	}
	#endregion
	
	#region Public methods
	/// <summary>
	/// Callbacks may be null; the click handlers check for null before calling them.
	/// </summary>
	public void Init(Sprite Icon, Action nextClick, Action prevClick)
	{
		image.sprite = Icon;
		onClickNext = nextClick;
		onClickPrev = prevClick;
	}

    /// <summary>
    /// Passing true activates both this object and the mask; passing false deactivates both.
    /// </summary>
    public void ElementsActive(Boolean hide)
    {
        gameObject.SetActive(hide);
        mask.gameObject.SetActive(hide);
    }
	#endregion
	
	#region Private methods
	private void OnClickPrev()
	{
		if (onClickPrev != null)
			onClickPrev();
	}
	
	private void OnClickNext()
	{
		if (onClickNext != null)
			onClickNext();
	}
	#endregion
}
