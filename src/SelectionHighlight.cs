using UnityEngine;

/// <summary>
/// The mark laid on the ground around a selected spot (a house a fence belongs to, ...). Shown
/// by moving and sizing Highlight, or this object when none is set, and activating it.
/// </summary>
public class SelectionHighlight : MonoBehaviour {
    public static SelectionHighlight instance;

    public GameObject Highlight;

    private GameObject Target {
        get { return Highlight != null ? Highlight : gameObject; }
    }

    private void Awake() {
        instance = this;
        Hide();
    }

    private void OnDestroy() {
        if (instance == this) {
            instance = null;
        }
    }

    /// <summary>
    /// Centres the mark on the point, _size cells wide (x) and deep (z).
    /// </summary>
    public void ShowHighlight(Vector3 _center, Vector2 _size) {
        var target = Target.transform;
        target.position = new Vector3(_center.x, target.position.y, _center.z);
        target.localScale = new Vector3(_size.x, target.localScale.y, _size.y);
        Target.SetActive(true);
    }

    public void Hide() {
        Target.SetActive(false);
    }
}
