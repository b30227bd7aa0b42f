using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// A scrolled list of many entries drawn with a few reused rows: only the entries in view,
    /// visibleCount of them from the scroll position on, have a row.
    /// </summary>
    public class PooledScrollPanel : MonoBehaviour
    {
        [SerializeField] private ScrollRect scroller;
        /// <summary>
        /// A row; one of its components implements IPooledScrollPanelItem.
        /// </summary>
        [SerializeField] private GameObject itemPrefab;
        [SerializeField] private int visibleCount = 6;

        public event Action<IPooledScrollPanelItem> OnItemShow;
        public event Action<IPooledScrollPanelItem> OnItemHide;

        public ScrollRect Scroller
        {
            get { return scroller; }
        }

        private IList data;
        private int first;
        private readonly Dictionary<int, IPooledScrollPanelItem> shown = new Dictionary<int, IPooledScrollPanelItem>();
        private readonly Stack<IPooledScrollPanelItem> free = new Stack<IPooledScrollPanelItem>();

        private int Count
        {
            get { return data == null ? 0 : data.Count; }
        }

        private void Awake()
        {
            if (scroller != null)
                scroller.onValueChanged.AddListener(OnScroll);
        }

        /// <summary>
        /// Shows a new list of entries, from the top unless _keepScroll is set.
        /// </summary>
        public void Set(IList _data, bool _keepScroll = false)
        {
            HideAll();
            data = _data;
            if (!_keepScroll)
                first = 0;
            Refresh();
        }

        public void Clear()
        {
            HideAll();
            data = null;
            first = 0;
        }

        /// <summary>
        /// Scrolls so that the entry at _index is the first one in view, as far as the list allows.
        /// </summary>
        public void ScrollTo(int _index)
        {
            first = _index;
            Refresh();
        }

        public void ScrollTo(object _entry)
        {
            if (data == null)
                return;
            int index = data.IndexOf(_entry);
            if (index >= 0)
                ScrollTo(index);
        }

        /// <summary>
        /// The row showing an entry that matches. An entry out of view is scrolled to when
        /// _scrollTo is set, else not found.
        /// </summary>
        public IPooledScrollPanelItem Find(Predicate<object> _match, bool _scrollTo)
        {
            foreach (KeyValuePair<int, IPooledScrollPanelItem> pair in shown)
            {
                if (_match(pair.Value.Data))
                    return pair.Value;
            }
            if (!_scrollTo)
                return null;
            for (int i = 0; i < Count; i++)
            {
                if (!_match(data[i]))
                    continue;
                ScrollTo(i);
                IPooledScrollPanelItem item;
                return shown.TryGetValue(i, out item) ? item : null;
            }
            return null;
        }

        /// <summary>
        /// The scroll position (0..1 along the scrolled axis) picks the first entry in view.
        /// </summary>
        private void OnScroll(Vector2 _position)
        {
            float k = scroller.vertical && !scroller.horizontal ? 1f - _position.y : _position.x;
            first = Mathf.RoundToInt(k * Mathf.Max(0, Count - visibleCount));
            Refresh();
        }

        private void Refresh()
        {
            first = Mathf.Clamp(first, 0, Mathf.Max(0, Count - visibleCount));
            int last = Mathf.Min(Count, first + visibleCount) - 1;

            // Rows whose entry left the view are hidden first, so they can be reused below.
            List<int> leaving = new List<int>();
            foreach (int index in shown.Keys)
            {
                if (index < first || index > last)
                    leaving.Add(index);
            }
            foreach (int index in leaving)
                Hide(index);

            for (int index = first; index <= last; index++)
            {
                if (shown.ContainsKey(index))
                    continue;
                IPooledScrollPanelItem item = free.Count > 0 ? free.Pop() : Create();
                if (item == null)
                    return;
                shown.Add(index, item);
                item.Data = data[index];
                item.gameObject.SetActive(true);
                item.transform.SetSiblingIndex(index - first);
                item.OnShow();
                if (OnItemShow != null)
                    OnItemShow(item);
            }
        }

        private void HideAll()
        {
            foreach (int index in new List<int>(shown.Keys))
                Hide(index);
        }

        private void Hide(int _index)
        {
            IPooledScrollPanelItem item = shown[_index];
            shown.Remove(_index);
            item.OnHide();
            item.gameObject.SetActive(false);
            free.Push(item);
            if (OnItemHide != null)
                OnItemHide(item);
        }

        private IPooledScrollPanelItem Create()
        {
            Transform parent = scroller != null && scroller.content != null ? scroller.content : transform;
            GameObject go = Instantiate(itemPrefab, parent);
            go.transform.localScale = Vector3.one;
            foreach (MonoBehaviour component in go.GetComponents<MonoBehaviour>())
            {
                IPooledScrollPanelItem item = component as IPooledScrollPanelItem;
                if (item != null)
                    return item;
            }
            Debug.LogError("PooledScrollPanel: the row prefab has no IPooledScrollPanelItem");
            Destroy(go);
            return null;
        }
    }
}
