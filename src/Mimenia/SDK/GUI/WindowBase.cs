using System;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Base of every window. A window lives under the GUIManager, is hidden while closed and is
    /// opened and closed through Open and Close, which run OnOpen/OnClose and raise the events.
    /// </summary>
    public class WindowBase : GUIElement<WindowBase>
    {
        [Flags]
        public enum WindowSettings
        {
            None = 0,
            /// <summary>
            /// Opens over the windows already open instead of closing them.
            /// </summary>
            Popup = 1,
            /// <summary>
            /// A minor window: no backdrop, and not counted when asking whether windows are open
            /// while secondary ones are ignored.
            /// </summary>
            Secondary = 2,
            /// <summary>
            /// Closes only on its own buttons, not when the camera scrolls.
            /// </summary>
            ManualCloseOnly = 4,
        }

        public WindowSettings Settings;

        /// <summary>
        /// Set by windows that fill their content over several frames.
        /// </summary>
        [NonSerialized]
        public bool isLoading;

        public bool IsOpened { get; private set; }

        public event Action OnThisOpened;
        public event Action OnThisClosed;
        /// <summary>
        /// Asked before opening; every handler must agree.
        /// </summary>
        public event Func<WindowBase, bool> CanOpen;

        protected virtual void Awake()
        {
        }

        /// <summary>
        /// A window hidden from outside (its object or a parent turned off) counts as closed.
        /// </summary>
        protected virtual void OnDisable()
        {
            if (IsOpened)
                Closed(false);
        }

        public virtual void OnOpen()
        {
        }

        public virtual void OnClose()
        {
        }

        protected virtual bool TryOpen()
        {
            return true;
        }

        protected virtual bool TryClose()
        {
            return true;
        }

        /// <summary>
        /// False when the window is already open or refuses to open (TryOpen, CanOpen).
        /// </summary>
        public bool Open()
        {
            if (IsOpened || !TryOpen())
                return false;
            if (CanOpen != null)
            {
                foreach (Func<WindowBase, bool> check in CanOpen.GetInvocationList())
                {
                    if (!check(this))
                        return false;
                }
            }

            GUIManager manager = GUIManager.Instance;
            // A normal window replaces the open ones; a popup opens over them.
            if (manager != null && (Settings & WindowSettings.Popup) == 0)
                manager.CloseOthers(this);

            IsOpened = true;
            gameObject.SetActive(true);
            // The window drawn last is the one on top.
            transform.SetAsLastSibling();
            if (manager != null)
                manager.RefreshBackground();

            OnOpen();
            if (OnThisOpened != null)
                OnThisOpened();
            GUIManager.WindowOpened(this);
            return true;
        }

        /// <summary>
        /// Windows opened for an entity override this; the base ignores the entity.
        /// </summary>
        public virtual bool Open(EntityBase _entity)
        {
            return Open();
        }

        /// <summary>
        /// Does nothing when the window is closed or refuses to close (TryClose).
        /// </summary>
        public void Close()
        {
            if (!IsOpened || !TryClose())
                return;
            Closed(true);
        }

        private void Closed(bool _hide)
        {
            IsOpened = false;
            OnClose();
            if (_hide)
                gameObject.SetActive(false);

            GUIManager manager = GUIManager.Instance;
            if (manager != null)
                manager.RefreshBackground();
            if (OnThisClosed != null)
                OnThisClosed();
            GUIManager.WindowClosed(this);
        }

        /// <summary>
        /// Opens the window of type T (made from its prefab when needed) and returns it.
        /// </summary>
        public static T Open<T>() where T : WindowBase
        {
            return GUIManager.Instance.OpenWindow<T>();
        }

        public static void Close<T>() where T : WindowBase
        {
            T window = GUIManager.Instance.GetWindow<T>();
            if (window != null)
                window.Close();
        }
    }
}
