using System.Collections.Generic;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;

/// <summary>
/// The arrows and hands that point at things, kept per owner (a tutorial, a quest stage, a
/// window) so each owner shows, hides and clears only its own. The arrow and the hand are made from
/// Resources/GUI/FloatingArrow and Resources/GUI/TutorialHand under the GUI manager.
/// </summary>
public static class FloatingGUI
{
    public const string ArrowPrefab = "GUI/FloatingArrow";
    public const string HandPrefab = "GUI/TutorialHand";

    private static readonly Dictionary<object, List<FloatingElement>> elements = new Dictionary<object, List<FloatingElement>>();
    private static readonly Dictionary<object, FloatingElement> hands = new Dictionary<object, FloatingElement>();
    /// <summary>
    /// Owners whose elements are hidden or shown regardless; the others show theirs.
    /// </summary>
    private static readonly Dictionary<object, bool> visibility = new Dictionary<object, bool>();

    public static void ArrowShow(object _owner, EntityBase _entity, Vector3 _side, float _rotation = 0f)
    {
        if (_entity != null)
            ArrowShow(_owner, _entity.ViewObjectTransform, _side, _rotation);
    }

    /// <summary>
    /// An arrow at _target, moved by _side from it and turned by _rotation degrees.
    /// </summary>
    public static void ArrowShow(object _owner, Transform _target, Vector3 _side, float _rotation = 0f)
    {
        FloatingElement arrow = Create(_owner, ArrowPrefab);
        if (arrow == null)
            return;
        arrow.Targets.Add(new FloatingElement.Target(_target, null, _side));
        arrow.transform.localRotation = Quaternion.Euler(0f, 0f, _rotation);
    }

    /// <summary>
    /// A new hand for the owner, starting at _target; HandAppend adds the next stops.
    /// </summary>
    public static void HandBegin(object _owner, Transform _target, Easing.EaseFunction _ease, Vector3 _offset = default(Vector3))
    {
        FloatingElement hand;
        if (hands.TryGetValue(_owner, out hand))
            Remove(_owner, hand);
        HandAppend(_owner, _target, _ease, _offset);
    }

    public static void HandAppend(object _owner, Transform _target, Easing.EaseFunction _ease = null, Vector3 _offset = default(Vector3))
    {
        FloatingElement hand;
        if (!hands.TryGetValue(_owner, out hand) || hand == null)
        {
            hand = Create(_owner, HandPrefab);
            if (hand == null)
                return;
            hands[_owner] = hand;
        }
        hand.Targets.Add(new FloatingElement.Target(_target, _ease, _offset));
    }

    /// <summary>
    /// Removes the owner's arrows and hand.
    /// </summary>
    public static void Hide(object _owner)
    {
        if (_owner == null)
            return;
        List<FloatingElement> list;
        if (elements.TryGetValue(_owner, out list))
        {
            foreach (FloatingElement element in list)
            {
                if (element != null)
                    Object.Destroy(element.gameObject);
            }
            elements.Remove(_owner);
        }
        hands.Remove(_owner);
    }

    /// <summary>
    /// Shows or hides the owner's elements, now and those made later.
    /// </summary>
    public static void SetVisible(object _owner, bool _visible)
    {
        visibility[_owner] = _visible;
        Apply(_owner);
    }

    /// <summary>
    /// The owner is done: its elements go and its visibility setting is forgotten.
    /// </summary>
    public static void ClearVisible(object _owner)
    {
        Hide(_owner);
        visibility.Remove(_owner);
    }

    public static bool DoesExists(object _owner)
    {
        List<FloatingElement> list;
        if (_owner == null || !elements.TryGetValue(_owner, out list))
            return false;
        list.RemoveAll(_e => _e == null);
        return list.Count > 0;
    }

    private static FloatingElement Create(object _owner, string _prefab)
    {
        if (_owner == null || GUIManager.Instance == null)
            return null;
        GameObject prefab = Resources.Load<GameObject>(_prefab);
        if (prefab == null)
        {
            Debug.LogError("FloatingGUI: no prefab Resources/" + _prefab);
            return null;
        }
        GameObject go = Object.Instantiate(prefab, GUIManager.Instance.transform);
        FloatingElement element = go.GetComponent<FloatingElement>();
        if (element == null)
        {
            Debug.LogError("FloatingGUI: Resources/" + _prefab + " holds no FloatingElement");
            Object.Destroy(go);
            return null;
        }
        List<FloatingElement> list;
        if (!elements.TryGetValue(_owner, out list))
        {
            list = new List<FloatingElement>();
            elements.Add(_owner, list);
        }
        list.Add(element);
        Apply(_owner);
        return element;
    }

    private static void Remove(object _owner, FloatingElement _element)
    {
        List<FloatingElement> list;
        if (elements.TryGetValue(_owner, out list))
            list.Remove(_element);
        hands.Remove(_owner);
        if (_element != null)
            Object.Destroy(_element.gameObject);
    }

    private static void Apply(object _owner)
    {
        bool visible;
        if (!visibility.TryGetValue(_owner, out visible))
            visible = true;
        List<FloatingElement> list;
        if (!elements.TryGetValue(_owner, out list))
            return;
        foreach (FloatingElement element in list)
        {
            if (element != null)
                element.gameObject.SetActive(visible);
        }
    }
}
