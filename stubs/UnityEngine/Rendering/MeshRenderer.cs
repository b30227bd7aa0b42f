// Stand-in for UnityEngine.MeshRenderer (Unity engine): renders the MeshFilter's mesh; here only Renderer state.
namespace UnityEngine
{
    public class MeshRenderer : Renderer
    {
    }
}
