using UnityEngine;
[RequireComponent(typeof(MeshFilter))]
public class TiledAreaBase : TiledGrid
{
    #region Unity Lifecycle
    protected override void Awake()
    {
        Map.onGridUpdate += UpdateGrid;
        base.Awake();
    }
    protected override void OnDestroy()
    {
        // Removes the handler added in Awake so the event stops calling into this destroyed
        // component.
        Map.onGridUpdate -= UpdateGrid;
        base.OnDestroy();
    }
    public void UpdateGrid(Vector3 center, int onGridUpdatewidth, int depth,float _angle)
    {
       
        var gridgraph = AstarPath.active.astarData.gridGraph;
        // The origin is the graph's x/z center minus half its width and depth; for example, center
        // x 10 with width 20 gives origin x 0.
        Init(new Vector2(gridgraph.center.x - gridgraph.width * 0.5f, gridgraph.center.z - gridgraph.depth * 0.5f), gridgraph.width, gridgraph.depth);
           
        
    }
    #endregion
}
