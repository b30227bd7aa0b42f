using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Keeps the windows, which are its children. A window is found by its exact type; one that is
    /// not there yet is made from its prefab, Resources/GUI/&lt;type name&gt;, under this object.
    /// Also runs the queue of windows and actions that wait until no window is open.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        /// <summary>
        /// Folder under Resources that holds one prefab per window, named after the window's type.
        /// </summary>
        public const string PrefabFolder = "GUI/";

        public static GUIManager Instance { get; private set; }

        public static event Action<WindowBase> OnWindowOpened;
        public static event Action<WindowBase> OnWindowClosed;

        private readonly List<WindowBase> windows = new List<WindowBase>();
        private readonly HashSet<WindowBase> woken = new HashSet<WindowBase>();
        private readonly Queue<Action> queue = new Queue<Action>();
        private bool backgroundShown;

        private void Awake()
        {
            Instance = this;
            windows.AddRange(GetComponentsInChildren<WindowBase>(true));
        }

        /// <summary>
        /// Every window present at start is woken once (so its Awake runs and its static instance is
        /// set) and hidden unless it was opened meanwhile.
        /// </summary>
        private void Start()
        {
            foreach (WindowBase window in GetComponentsInChildren<WindowBase>(true))
            {
                if (!windows.Contains(window))
                    windows.Add(window);
                Wake(window);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Queued entries run one after another, each only while no window is open; one that opens a
        /// window makes the rest wait until it is closed.
        /// </summary>
        private void Update()
        {
            while (queue.Count > 0 && !AnyWindowsOpened(true, false))
            {
                Action action = queue.Dequeue();
                action();
            }
        }

        /// <summary>
        /// The first time a window is met it is turned on once, so its Awake has run before it is
        /// used, and then hidden unless it is open.
        /// </summary>
        private void Wake(WindowBase _window)
        {
            if (!woken.Add(_window) || _window.IsOpened)
                return;
            GameObject go = _window.gameObject;
            if (!go.activeSelf)
                go.SetActive(true);
            if (!_window.IsOpened)
                go.SetActive(false);
        }

        public T GetWindow<T>() where T : WindowBase
        {
            return (T)GetWindow(typeof(T));
        }

        public WindowBase GetWindow(Type _type)
        {
            WindowBase window = Find(_type);
            if (window != null)
            {
                Wake(window);
                return window;
            }

            // A window added under this object since the last look is picked up here.
            foreach (WindowBase child in GetComponentsInChildren<WindowBase>(true))
            {
                if (!windows.Contains(child))
                    windows.Add(child);
            }
            window = Find(_type);
            if (window != null)
            {
                Wake(window);
                return window;
            }

            GameObject prefab = Resources.Load<GameObject>(PrefabFolder + _type.Name);
            if (prefab == null)
            {
                Debug.LogError("GUIManager: no window " + _type.Name + " and no prefab Resources/" + PrefabFolder + _type.Name);
                return null;
            }
            GameObject go = Instantiate(prefab, transform);
            go.name = prefab.name;
            foreach (WindowBase child in go.GetComponentsInChildren<WindowBase>(true))
            {
                windows.Add(child);
                if (child.GetType() == _type)
                    window = child;
            }
            if (window == null)
            {
                Debug.LogError("GUIManager: prefab " + PrefabFolder + _type.Name + " holds no " + _type.Name);
                return null;
            }
            Wake(window);
            return window;
        }

        private WindowBase Find(Type _type)
        {
            windows.RemoveAll(_w => _w == null);
            foreach (WindowBase window in windows)
            {
                if (window.GetType() == _type)
                    return window;
            }
            return null;
        }

        /// <summary>
        /// Opens the window of type T and returns it, opened or not.
        /// </summary>
        public T OpenWindow<T>() where T : WindowBase
        {
            T window = GetWindow<T>();
            if (window != null)
                window.Open();
            return window;
        }

        public T OpenWindow<T>(EntityBase _entity) where T : WindowBase
        {
            T window = GetWindow<T>();
            if (window != null)
                window.Open(_entity);
            return window;
        }

        /// <summary>
        /// Opens the window of type T once no window is open, after the windows and actions queued
        /// before it. It opens through Open(EntityBase) with no entity, so a window can refuse.
        /// </summary>
        public void OpenWindowQueued<T>() where T : WindowBase
        {
            queue.Enqueue(() =>
            {
                T window = GetWindow<T>();
                if (window != null && !window.IsOpened)
                    window.Open((EntityBase)null);
            });
        }

        /// <summary>
        /// Runs the action once no window is open, after what was queued before it.
        /// </summary>
        public void CallInQueue(Action _action)
        {
            if (_action != null)
                queue.Enqueue(_action);
        }

        /// <summary>
        /// Secondary windows stay open unless _withSecondary is set. A window that refuses to close
        /// stays open.
        /// </summary>
        public void CloseAllWindows(bool _withSecondary = false)
        {
            foreach (WindowBase window in windows.ToArray())
            {
                if (window == null || !window.IsOpened)
                    continue;
                if (!_withSecondary && (window.Settings & WindowBase.WindowSettings.Secondary) != 0)
                    continue;
                window.Close();
            }
        }

        /// <summary>
        /// Whether a window is open, leaving out secondary and/or popup windows as asked.
        /// </summary>
        public bool AnyWindowsOpened(bool _ignoreSecondary = true, bool _ignorePopup = false)
        {
            foreach (WindowBase window in windows)
            {
                if (window == null || !window.IsOpened)
                    continue;
                if (_ignoreSecondary && (window.Settings & WindowBase.WindowSettings.Secondary) != 0)
                    continue;
                if (_ignorePopup && (window.Settings & WindowBase.WindowSettings.Popup) != 0)
                    continue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// A locked area was tapped: the area unlock window, whose OK buys it through Area.DoUnlock
        /// (opened at once with its reward, or on a timer).
        /// </summary>
        public void OnAreaSelect(Area _area)
        {
            if (_area == null)
                return;
            UIExtendBigAreaInterface.Show(_area);
        }

        /// <summary>
        /// A normal window is opening: the open windows other than popups are closed.
        /// </summary>
        internal void CloseOthers(WindowBase _opening)
        {
            foreach (WindowBase window in windows.ToArray())
            {
                if (window == null || window == _opening || !window.IsOpened)
                    continue;
                if ((window.Settings & WindowBase.WindowSettings.Popup) != 0)
                    continue;
                window.Close();
            }
        }

        /// <summary>
        /// The backdrop lies just under the top open window that is not secondary, and goes when
        /// there is none.
        /// </summary>
        internal void RefreshBackground()
        {
            WindowBase top = null;
            foreach (WindowBase window in windows)
            {
                if (window == null || !window.IsOpened || (window.Settings & WindowBase.WindowSettings.Secondary) != 0)
                    continue;
                if (!(window.transform is RectTransform))
                    continue;
                if (top == null || window.transform.GetSiblingIndex() > top.transform.GetSiblingIndex())
                    top = window;
            }
            if (top != null)
            {
                WindowBackground.Show(true, top);
                backgroundShown = true;
            }
            else if (backgroundShown)
            {
                WindowBackground.Show(false, (WindowBase)null);
                backgroundShown = false;
            }
        }

        internal static void WindowOpened(WindowBase _window)
        {
            if (OnWindowOpened != null)
                OnWindowOpened(_window);
        }

        internal static void WindowClosed(WindowBase _window)
        {
            if (OnWindowClosed != null)
                OnWindowClosed(_window);
        }
    }
}
