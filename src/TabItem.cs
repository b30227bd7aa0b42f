/*
 * A shop category tab that shows an icon and a new-item badge, and plays its animation a frame
 * later. When clicked, it reports its category index through the static onClick, which ShopWindow
 * subscribes to while enabled.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class TabItem : MonoBehaviour
{
	public Image icon;
    public Image tabImage;
    public Text CountOfNew;
    public Button myButton;
    public Animator _myAnimator;

    public static Action<int> onClick;

    private int CatNo;
    private bool active;

    /// <summary>
    /// Waits one frame, then plays "Normal" when activated and "Pressed" otherwise.
    /// </summary>
    IEnumerator PlayAnim(bool pActivate)
    {
        yield return null;
        if(_myAnimator != null)
         _myAnimator.Play(pActivate? "Normal" : "Pressed");

        yield return null;
    }

    public void Init(Sprite pIcon, int pCountNew, bool pActivate, int pCatNo)
    {
        CatNo = pCatNo;
        if(pCountNew < 1)
        {
            CountOfNew.transform.parent.gameObject.SetActive(false);
        } else
        {
            CountOfNew.transform.parent.gameObject.SetActive(true);
            CountOfNew.text = pCountNew.ToString();
        }
        icon.sprite = pIcon;
        StartCoroutine(PlayAnim(pActivate));
    }
    /// <summary>
    /// The default count of -1 only replays the animation and leaves the badge as it is; a count
    /// below 1 hides the badge.
    /// </summary>
    public void Reset(bool pActivate, int pCountNew = -1)
    {
        StartCoroutine(PlayAnim(pActivate));
        if (pCountNew == -1)
            return;
        if (pCountNew < 1)
        {
            CountOfNew.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            CountOfNew.transform.parent.gameObject.SetActive(true);
            CountOfNew.text = pCountNew.ToString();
        }
    }

    /// <summary>
    /// Coroutines cannot start on an inactive object, so the animation plays only when the tab is
    /// active and enabled.
    /// </summary>
    public void Init(Sprite pIcon, String pName, bool pActivate, int pCatNo)
    {
        CatNo = pCatNo;
        icon.sprite = pIcon;
        active = pActivate;
        if (this.isActiveAndEnabled) 
            StartCoroutine(PlayAnim(active));
    }

    private void OnEnable()
    {
        myButton.onClick.AddListener(OnClick);
    }

    /// <summary>
    /// Removing all listeners here means re-enabling binds OnClick exactly once.
    /// </summary>
    private void OnDisable()
    {
        myButton.onClick.RemoveAllListeners();
    }

    public void OnClick()
    {
        onClick.Execute(CatNo);
    }
}
