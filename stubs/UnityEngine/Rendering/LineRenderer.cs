// Stand-in for UnityEngine.LineRenderer (Unity engine): holds the line's points; draws nothing.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public bool useWorldSpace = true;

        public int positionCount
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value < 0 ? 0 : value); }
        }

        /// <summary>The legacy form of setting positionCount.</summary>
        public void SetVertexCount(int count)
        {
            positionCount = count;
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions[index] = position;
        }
    }
}
