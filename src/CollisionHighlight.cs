using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// While a map object is dragged, marks each cell under it: free cells in FreeColor, taken ones
/// in BlockedColor, and with the border shown, the ring kept clear around it in BorderColor.
/// The marks are copies of TilePrefab laid on the cells.
/// </summary>
public class CollisionHighlight : MonoBehaviour {
    public static CollisionHighlight instance;

    public GameObject TilePrefab;
    public Color FreeColor = new Color(0f, 1f, 0f, 0.5f);
    public Color BlockedColor = new Color(1f, 0f, 0f, 0.5f);
    public Color BorderColor = new Color(1f, 1f, 0f, 0.3f);

    private readonly List<GameObject> tiles = new List<GameObject>();
    private int used;

    private void Awake() {
        instance = this;
    }

    private void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }

    /// <summary>
    /// Marks the nodes under the object; _highlightBubble also marks the safety ring around it.
    /// </summary>
    public void ShowCollisions(MapObject _object, List<GraphNode> _nodes, bool _highlightBubble) {
        used = 0;
        if (_object != null && _nodes != null) {
            foreach (var node in _nodes) {
                Mark(node, Map.NodeIsAvailable(_object, node) ? FreeColor : BlockedColor);
            }
            if (_highlightBubble) {
                var ring = Map.GetSafetyNodes(_object.BoundingBoxCeiled);
                if (ring != null) {
                    foreach (var node in ring) {
                        Mark(node, BorderColor);
                    }
                }
            }
        }
        for (int i = used; i < tiles.Count; i++) {
            tiles[i].SetActive(false);
        }
    }

    public void HideCollisions() {
        used = 0;
        foreach (var tile in tiles) {
            tile.SetActive(false);
        }
    }

    private void Mark(GraphNode _node, Color _color) {
        if (TilePrefab == null) {
            return;
        }
        GameObject tile;
        if (used < tiles.Count) {
            tile = tiles[used];
        }
        else {
            tile = Instantiate(TilePrefab);
            tile.transform.SetParent(transform, false);
            tiles.Add(tile);
        }
        used++;
        tile.transform.position = (Vector3)_node.position;
        var sprite = tile.GetComponent<SpriteRenderer>();
        if (sprite != null) {
            sprite.color = _color;
        }
        tile.SetActive(true);
    }
}
