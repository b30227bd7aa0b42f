/*
 * Scene-side view of an EntityBase. It caches its own transform in Awake and creates helper nodes
 * for bubbles and attached children on first use. It can also swap its visible children for
 * foundation tiles marked with an edit-mode icon. ShowFoundation and HideFoundation share
 * foundationMode, the hidden-part list and the tile list, so a hide call undoes what the preceding
 * show set up.
 */
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Pathfinding;
using UnityEngine;

[SelectionBase]
public class EntityView : MonoBehaviour, IEntityView {
    [System.NonSerialized]
    public EntityBase Entity;

    [System.NonSerialized]
    public Transform Transform;
    
    [System.NonSerialized]
    private Transform bubbleNode;
    /// <summary>
    /// Looked up once through Bubbles.GetBubbleNode on the cached Transform, which is only set in
    /// Awake.
    /// </summary>
    public Transform BubbleNode {
        get {
            if (bubbleNode != null) {
                return bubbleNode;
            }

            return bubbleNode = Bubbles.GetBubbleNode(this.Transform);
        }
    }

    [System.NonSerialized]
    private Transform childNode;
    /// <summary>
    /// On first access a "childs" object is placed under the view with zero local offset, then
    /// moved under the view's first child while keeping its world pose.
    /// </summary>
    public Transform ChildNode {
        get {
            if (childNode == null) {
                GameObject _childNode = new GameObject("childs");
                childNode = _childNode.transform;
                var _transform = this.Transform;
                childNode.SetParent(_transform, false);

                if (Transform.childCount > 0) {
                    childNode.SetParent(Transform.GetChild(0), true);
                }
            }

            return childNode;
        }
    }
    
    private IEntityView[] viewInterfaces;
    public IEntityView[] ViewInterfaces {
        // Cached on first use; it includes inactive children and this component itself, so
        // IEntityView parts added later are not seen.
        get { return viewInterfaces ?? (viewInterfaces = GetComponentsInChildren<IEntityView>(true)); }
    }

    protected virtual void Awake() {
        Transform = gameObject.transform;
    }

    protected virtual void Start() {}

    public virtual void Init(EntityBase _base, EntityData _data) {}
  
    private bool foundationMode;
    private List<GameObject> visibleParts = new List<GameObject>();
    BubbleGroup editModeBubble;
    public void ShowFoundation() {
        if (foundationMode) {
            return;
        }
        // The flag is set before the size check, so an object with zero size still counts as in
        // foundation mode and repeat calls return early.
        foundationMode = true;
        var _moData = Entity.GetData<ComponentMapObjectData>();
        var _moSettings = _moData.Settings;
        if (_moSettings.Size == Vector3.zero) {
            return;
        }

        for(int i = 0; i < Transform.childCount; i++) {
            var _go = Transform.GetChild(i).gameObject;
            // The bubble node stays visible so the edit-mode icon can be seen; each hidden part is
            // remembered for HideFoundation.
            if (_go.activeSelf && _go != BubbleNode.gameObject) {
                visibleParts.Add(_go);
                _go.SetActive(false);
            }
        }

        editModeBubble = Bubbles.ShowIcon(BubbleNode, _moSettings.EditModeIcon ?? Icons.coinIcon.GetSprite(), null);

        var _nodes = _moData.mapObject.Nodes;
        foreach (var _node in _nodes) {
            var  _tile = Instantiate(_moSettings.Foundation);
            var _tileTransform = _tile.transform;
            var _scale = _tileTransform.localScale;
            _tileTransform.position = (Vector3)_node.position;
            // Reparenting keeps the world position; the prefab's local scale is then put back so
            // the parent's scale does not resize the tile.
            _tileTransform.SetParent(Transform, true);
            _tileTransform.localScale = _scale;
            foundationTiles.Add(_tile);
        }
    }

    private List<GameObject> foundationTiles = new List<GameObject>();
    public void HideFoundation() {
        if (!foundationMode) {
            return;
        }
        foundationMode = false;

        Bubbles.Hide(editModeBubble, 0);
        foreach (var _go in visibleParts) {
            // Parts destroyed in the meantime compare equal to null in Unity and are skipped.
            if (_go != null) {
                _go.SetActive(true);
            }
        }

        foreach (var _tile in foundationTiles) {
            Destroy(_tile);
        }
        foundationTiles.Clear();
        visibleParts.Clear();
    }
}
