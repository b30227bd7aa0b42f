/*
 * Drives a draggable flag that extends the path while edit mode is on. During a drag, each time
 * the nav-grid mouse position moves at least half a CellWidth from the last recorded position, one
 * cell is added there with Path.AddPoint and no routing. MoveToDefault places the flag back over
 * CurrentPoint.
 */
using UnityEngine;
using Mimenia.SDK.Road;

public class PathFlag : RoadFlagBase
{

    protected override void Drag(ref Transform _draggedObject)
    {
        if (!Path.Instance.EditMode || _draggedObject != null) return;
        _draggedObject = transform;
        var newMousePos = GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition);
        // A zero last position or an unchanged mouse only records the position.
        if (lastMousePosition == Vector3.zero || lastMousePosition == newMousePos)
        {
            lastMousePosition = newMousePos;
            return;
        }

        var d = Vector3.Distance(lastMousePosition, newMousePos);

        // With CellWidth 2, moves shorter than 1 are ignored.
        if (d < Path.Instance.CellWidth / 2) return;


        lastMousePosition = newMousePos;

        var newPoint = new RoadPoint(lastMousePosition, Path.Instance);
        Path.Instance.AddPoint(newPoint, false);
        _draggedObject = transform;
    }

    public override void MoveToDefault()
    {
        // Needs a non-null CurrentPoint; the flag sits 0.6 units up, offset by defaultPosition.
        transform.position = new Vector3(Path.Instance.CurrentPoint.PointToWorld.x, 0.6f, Path.Instance.CurrentPoint.PointToWorld.y) + defaultPosition;
    }
}
