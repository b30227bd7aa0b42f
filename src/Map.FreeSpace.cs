using Pathfinding;
using UnityEngine;

/// <summary>
/// The map's search for room and its generation state.
/// </summary>
public partial class Map
{
	/// <summary>
	/// True while a map exists whose nav grid has not been set up yet (Start has not reached its
	/// second frame).
	/// </summary>
	public static bool IsGenerating
	{
		get { return instance != null && !NavInitialized; }
	}

	/// <summary>
	/// Looks for the nearest spot around _position where the object fits, ring by ring out to
	/// _radius cells (any negative radius searches the whole grid). The spot is snapped to the
	/// grid like a dragged object. The object's own cells count as free.
	/// </summary>
	public static bool FindFreeSpace(MapObject _object, Vector3 _position, out Vector3 _result, int _radius = -1)
	{
		_result = _position;
		if (_object == null || AstarPath.active == null || AstarPath.active.astarData == null)
			return false;
		GridGraph g = AstarPath.active.astarData.gridGraph;
		if (g == null)
			return false;

		int maxRadius = _radius < 0 ? Mathf.Max(g.Width, g.Depth) : _radius;
		Vector3 size = _object.MapSize;
		for (int r = 0; r <= maxRadius; r++)
		{
			// Walks the square ring at distance r: every cell with max(|dx|, |dz|) == r.
			for (int dx = -r; dx <= r; dx++)
			{
				for (int dz = -r; dz <= r; dz++)
				{
					if (Mathf.Abs(dx) != r && Mathf.Abs(dz) != r)
						continue;
					Vector3 candidate = SnapToNavGrid(_position + new Vector3(dx, 0f, dz), size);
					if (CheckFreeSpace(_object, candidate))
					{
						_result = candidate;
						return true;
					}
				}
			}
		}
		return false;
	}
}
