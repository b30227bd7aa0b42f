using UnityEngine;

/// <summary>
/// A row of a PooledScrollPanel. The panel reuses rows: it sets Data, then calls OnShow; OnHide
/// comes when the row leaves the view.
/// </summary>
public interface IPooledScrollPanelItem
{
    object Data { get; set; }
    GameObject gameObject { get; }
    Transform transform { get; }
    void OnShow();
    void OnHide();
}
