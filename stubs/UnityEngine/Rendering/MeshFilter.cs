// Stand-in for UnityEngine.MeshFilter (Unity engine): holds the mesh a MeshRenderer would draw.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }
}
