/*
 * Shows an animated shop image in place of the home icon and drives its animator between "start"
 * and "end" states. Awake caches the image and animator. OnEnable subscribes to
 * GUIManager.OnWindowClosed and OnDisable unsubscribes, so closing a ShopWindow plays "end".
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;

public class MagicButtonAnim : MonoBehaviour
{
    [SerializeField]
    private Image homeIcon;

    public GameObject ShopImage;

    private Image _shopImage;
    private Animator _animator;

    private void Awake()
    {
        _shopImage = ShopImage.GetComponent<Image>();
        _animator = ShopImage.GetComponent<Animator>();
    }

    public void SetSprite(bool isCurrent)
    {
        PlayAnim(isCurrent);

        ShopImage.SetActive(isCurrent);
        homeIcon.enabled = !isCurrent;
    }

    void OnEnable()
    {
        GUIManager.OnWindowClosed += WindowClosed;

        PlayAnim(true);
    }

    void OnDisable()
    {
        GUIManager.OnWindowClosed -= WindowClosed;
    }

    void WindowClosed(WindowBase wnd)
    {
        if(wnd is ShopWindow)
        {
            PlayAnim(false);
        }
    }

    /// <summary>
    /// The animator is optional: without one on ShopImage this does nothing.
    /// </summary>
    public void PlayAnim(bool play)
    {
        if(_animator != null)
        {
            _animator.Play(play ? "start" : "end");
        }
    }
}
