// Stand-in for the A* Pathfinding Project: AstarPath, the scene's pathfinder.
// Awake makes it the active one, sets up its graphs from their settings and scans them.
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;

	public AstarData astarData = new AstarData();

	private void Awake()
	{
		active = this;
		astarData.Awake();
		Scan();
	}

	/// <summary>Builds the nodes of every graph anew; node indices run on across graphs.</summary>
	public void Scan()
	{
		if (astarData.graphs == null) return;
		int nextIndex = 0;
		foreach (GridGraph graph in astarData.graphs)
		{
			if (graph == null) continue;
			graph.Scan(nextIndex);
			nextIndex += graph.nodes.Length;
		}
	}
}
