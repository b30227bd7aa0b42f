using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
    /// <summary>
    /// Keeps the children of a layout group for reuse: Clear hides them, getElement hands them out
    /// again by index and makes new ones from the prefab when there are too few.
    /// </summary>
    public class GroupLayoutPool : MonoBehaviour
    {
        [SerializeField] private LayoutElement prefab;

        private List<LayoutElement> elements;

        /// <summary>
        /// The elements already under this object count as the first ones; the prefab itself, when
        /// it is kept here as a template, does not.
        /// </summary>
        private List<LayoutElement> Elements
        {
            get
            {
                if (elements == null)
                {
                    elements = new List<LayoutElement>();
                    foreach (Transform child in transform)
                    {
                        LayoutElement element = child.GetComponent<LayoutElement>();
                        if (element != null && element != prefab)
                            elements.Add(element);
                    }
                }
                return elements;
            }
        }

        /// <summary>
        /// The first hidden element, shown, or a new one.
        /// </summary>
        public LayoutElement getElement()
        {
            List<LayoutElement> list = Elements;
            for (int i = 0; i < list.Count; i++)
            {
                if (!list[i].gameObject.activeSelf)
                    return getElement(i);
            }
            return getElement(list.Count);
        }

        /// <summary>
        /// The element at _index. Missing elements up to it are made when _create is set, else null
        /// is returned; with _activate the element is shown, else its state is left as it is.
        /// </summary>
        public LayoutElement getElement(int _index, bool _create = true, bool _activate = true)
        {
            if (_index < 0)
                return null;
            List<LayoutElement> list = Elements;
            if (_index >= list.Count)
            {
                if (!_create)
                    return null;
                while (list.Count <= _index)
                    list.Add(Create());
            }
            LayoutElement element = list[_index];
            if (_activate)
                element.gameObject.SetActive(true);
            return element;
        }

        /// <summary>
        /// Hides every element; they stay for reuse.
        /// </summary>
        public void Clear()
        {
            foreach (LayoutElement element in Elements)
            {
                if (element != null)
                    element.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A new element, hidden, after the others.
        /// </summary>
        private LayoutElement Create()
        {
            LayoutElement element = Instantiate(prefab, transform);
            element.name = prefab.name + " " + Elements.Count;
            element.transform.localScale = Vector3.one;
            element.gameObject.SetActive(false);
            return element;
        }
    }
}
