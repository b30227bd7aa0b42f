namespace Mimenia.SDK.Fences
{
    /// <summary>
    /// A side of a house fence, and a step to a neighbouring grid node (GraphNode.GetNeighboor).
    /// On the grid UP is -z, LEFT is +x, DOWN is +z and RIGHT is -x: the order of the grid's
    /// neighbour offsets 0..3.
    /// </summary>
    public enum Direction
    {
        UP,
        LEFT,
        DOWN,
        RIGHT
    }
}
