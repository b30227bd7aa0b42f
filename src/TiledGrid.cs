using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

/// <summary>
/// A flat mesh of grid cells laid over the map (area highlights). Init places the grid: its
/// corner and size in cells; ApplySoft builds the mesh of a set of cells over the next frame and
/// swaps it in.
/// </summary>
public class TiledGrid : MonoBehaviour
{
    /// <summary>
    /// A cell of a tiled grid, by its index in the grid (x + z * width).
    /// </summary>
    public interface ITile
    {
        int NodeInGridIndex { get; }
    }

    /// <summary>
    /// Fade meshes in and out instead of swapping them at once.
    /// </summary>
    public bool DoAnimate = true;
    /// <summary>
    /// A copy of the highlight object, used to fade out the mesh being replaced.
    /// </summary>
    public GameObject HighlightPrefab;

    private MeshFilter filter;
    private int width;

    protected MeshFilter Filter
    {
        get
        {
            if (filter == null)
                filter = GetComponent<MeshFilter>();
            return filter;
        }
    }

    protected virtual void Awake()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    /// <summary>
    /// Puts the grid's corner at _origin (x, z) and sizes it in cells.
    /// </summary>
    public void Init(Vector2 _origin, int _width, int _depth)
    {
        width = _width;
        transform.position = new Vector3(_origin.x, transform.position.y, _origin.y);
    }

    /// <summary>
    /// Builds the mesh of the nodes' cells on the next frame, then hands it to MeshCalculated and
    /// swaps it in. A newer call or StopAllCoroutines cancels a build still waiting.
    /// </summary>
    public void ApplySoft(List<GridNode> _nodes)
    {
        StopAllCoroutines();
        StartCoroutine(BuildRoutine(_nodes));
    }

    private IEnumerator BuildRoutine(List<GridNode> _nodes)
    {
        yield return null;
        Mesh mesh = BuildMesh(_nodes);
        MeshCalculated(mesh);
        SwitchMeshes(mesh);
    }

    /// <summary>
    /// Called with each mesh ApplySoft built, before it is shown.
    /// </summary>
    protected virtual void MeshCalculated(Mesh _mesh)
    {
    }

    protected void SwitchMeshes(Mesh _mesh)
    {
        SwitchMeshes(_mesh, Filter.sharedMesh);
    }

    /// <summary>
    /// Shows the new mesh and drops the previous one.
    /// </summary>
    protected virtual void SwitchMeshes(Mesh _meshNew, Mesh _meshPrevious)
    {
        Filter.sharedMesh = _meshNew;
        if (_meshPrevious != null && _meshPrevious != _meshNew)
            DestroyObject(_meshPrevious);
    }

    /// <summary>
    /// One quad per cell, in the grid's own space: the cell at (x, z) spans x..x+1, z..z+1.
    /// </summary>
    private Mesh BuildMesh(List<GridNode> _nodes)
    {
        var mesh = new Mesh();
        int count = _nodes == null ? 0 : _nodes.Count;
        var vertices = new Vector3[count * 4];
        var triangles = new int[count * 6];
        var uv = new Vector2[count * 4];
        int v = 0;
        int t = 0;
        for (int i = 0; i < count; i++)
        {
            int index = _nodes[i].NodeInGridIndex;
            float x = width > 0 ? index % width : 0;
            float z = width > 0 ? index / width : 0;

            triangles[t++] = v + 2;
            triangles[t++] = v + 1;
            triangles[t++] = v + 0;
            triangles[t++] = v + 0;
            triangles[t++] = v + 3;
            triangles[t++] = v + 2;

            uv[v] = new Vector2(0f, 0f);
            vertices[v++] = new Vector3(x, 0f, z);
            uv[v] = new Vector2(1f, 0f);
            vertices[v++] = new Vector3(x + 1f, 0f, z);
            uv[v] = new Vector2(1f, 1f);
            vertices[v++] = new Vector3(x + 1f, 0f, z + 1f);
            uv[v] = new Vector2(0f, 1f);
            vertices[v++] = new Vector3(x, 0f, z + 1f);
        }
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        return mesh;
    }
}
