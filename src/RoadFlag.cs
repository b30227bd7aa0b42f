/*
 * Road flag whose drag paints road. In edit mode, when no other object holds the drag, it claims
 * the drag and adds a snapped cell to TheRoad each time the cursor has moved at least half a cell.
 * The move methods place the flag above TheRoad's CurrentPoint, which must not be null.
 */
using Mimenia.SDK.Road;

using UnityEngine;

public class RoadFlag : Mimenia.SDK.Road.RoadFlagBase
{
    protected override void Drag(ref Transform _draggedObject)
    {
        if (!TheRoad.Instance.EditMode)
        {
            return;
        }
        if (_draggedObject != null)
        {
            return;
        }

        _draggedObject = transform;
        // The first call, or a call while the stored position equals the raw mouse position, only
        // records the cursor's nav position as the reference for the next move.
        if (lastMousePosition == Vector3.zero || lastMousePosition == Input.mousePosition)
        {
            lastMousePosition = GameCamera.instance.ScreenPointToNavCoord();
            return;
        }
        var dist = Vector3.Distance(lastMousePosition, GameCamera.instance.ScreenPointToNavCoord(Input.mousePosition));
        // Example: with CellWidth 2, moves shorter than 1 add nothing.
        if (dist < TheRoad.Instance.CellWidth/2f)
        {
            return;
        }
        lastMousePosition = GameCamera.instance.ScreenPointToNavCoord();
        RoadPoint newPoint = new RoadPoint(lastMousePosition, TheRoad.Instance);
        TheRoad.Instance.AddPoint(newPoint, false);
        _draggedObject = transform;
    }

    public void MoveToCenter()
    {
        transform.position = new Vector3(TheRoad.Instance.CurrentPoint.PointToWorld.x, 0.6f,
            TheRoad.Instance.CurrentPoint.PointToWorld.y);
    }

    public override void MoveToDefault()
    {
        transform.position = new Vector3(TheRoad.Instance.CurrentPoint.PointToWorld.x, 0.6f,
                                TheRoad.Instance.CurrentPoint.PointToWorld.y) + defaultPosition;
    }
}
