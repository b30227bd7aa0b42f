/*
 * Manages a single backdrop image placed just behind the active window or menu. Static Show,
 * ShowTransparent and Close find the instance, falling back to the first WindowBackground under
 * the GUI manager, inactive ones included. The instance Show then reparents the backdrop beside
 * the window, sets its color and fades it in. Close fades it out and disables the image when the
 * fade ends. Clicks on the backdrop close all open windows, or go to MapClick subscribers while
 * the road edit window is open.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    [RequireComponent(typeof(Image))]
    public class WindowBackground : MonoBehaviour, IPointerClickHandler
    {
        static Color shadow = Color.white;
        static Color transparent = new Color(0, 0, 0, 0);
        Image backImage;

        public static WindowBackground Instance { get; private set; }
        public delegate void MapClickHandler(Vector2 worldPoint);
        public event MapClickHandler MapClick;

        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                backImage = GetComponent<Image>();
            }

            // Every instance fetches its tweener, but only the first one sets Instance and
            // backImage.
            alphaTweener = GetComponent<TweenAlpha>();
            alphaTweener.duration = 0.2f;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // While road editing is open, clicks are forwarded as the screen-space pointer
            // position instead of closing windows.
            if (!GUIManager.Instance.GetWindow<UIRoadEditInterface>().IsOpened)
            {
                if (GUIManager.Instance.AnyWindowsOpened(true, false))
                {
                    GUIManager.Instance.CloseAllWindows(false);
                    Close();
                }
            }
            else MapClick(eventData.position);
        }

        TweenAlpha alphaTweener;
        public void Show(RectTransform windowTransform, bool black )
        {
            if (!gameObject.activeInHierarchy)
            {
                gameObject.SetActive(true);
                alphaTweener.ResetToBeginning();
            }
            backImage.enabled = true;
            backImage.color = !black ? transparent : shadow;
            // Clearing onFinished drops a pending Close callback, so a fade-out still in progress
            // cannot hide the backdrop once it is shown again.
            alphaTweener.onFinished = null;
            alphaTweener.PlayForward();

            Instance.transform.SetParent(windowTransform.parent);
            // Accounts for the backdrop's own slot when it already sits before the window.
            int index = windowTransform.GetSiblingIndex();
            // Example: with the window at 5 and the backdrop at 2, removing the backdrop shifts
            // the window to 4, so inserting at 4 leaves the backdrop right before it.
            if (Instance.transform.GetSiblingIndex() < index) index--;
            Instance.transform.SetSiblingIndex(index);
        }

        /// <summary>
        /// Only this overload asks for the shadow color; ShowTransparent and the menu overload pass
        /// false.
        /// </summary>
        public static void Show(bool show, WindowBase window)
        {
            if(!show)
            {
                Close();
                return;
            }

            if (Instance == null)
            {
                // The true argument includes inactive objects, so a hidden backdrop is still
                // found; if none is found, the call does nothing.
                WindowBackground[] gos = GUIManager.Instance.gameObject.GetComponentsInChildren<WindowBackground>(true);

                if (gos != null && gos.Length > 0)
                {
                    Instance = gos[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }
            RectTransform rt_window = window.transform as RectTransform;
            Instance.Show(rt_window, true);
        }
        public static void ShowTransparent(WindowBase window)
        {
            if (Instance == null)
            {
                WindowBackground[] gos = GUIManager.Instance.gameObject.GetComponentsInChildren<WindowBackground>(true);

                if (gos != null && gos.Length > 0)
                {
                    Instance = gos[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }
            RectTransform rt_window = window.transform as RectTransform;
            Instance.Show(rt_window, false);
        }

        public static void Show(bool show, MenuBase menu )
        {
            if (!show)
            {
                Close();
                return;
            }

            if (Instance == null)
            {
                WindowBackground[] gos = GUIManager.Instance.gameObject.GetComponentsInChildren<WindowBackground>(true);

                if (gos != null && gos.Length > 0)
                {
                    Instance = gos[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }
            RectTransform rt_window = menu.transform as RectTransform;
            Instance.Show(rt_window, false);
        }

        public static void Close()
        {
            if (Instance == null)
            {
                WindowBackground[] gos = GUIManager.Instance.gameObject.GetComponentsInChildren<WindowBackground>(true);

                if (gos != null && gos.Length > 0)
                {
                    Instance = gos[0];
                    Instance.backImage = Instance.gameObject.GetComponent<Image>();
                }
                else return;
            }

            // The callback runs when the reverse fade finishes and hides the image, while the game
            // object stays active.
            Instance.alphaTweener.onFinished = new System.Collections.Generic.List<EventDelegate>() { new EventDelegate(() => {
                Instance.backImage.enabled = false;
                Instance.backImage.color = transparent;
            }) };
            Instance.alphaTweener.PlayReverse();
        }
    }
}
