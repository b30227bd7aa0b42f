namespace Mimenia.SDK.Road
{
    /// <summary>
    /// The shape of a road cell by its road neighbours, as bits: right 1, left 2, bottom (down) 4,
    /// top (up) 8; a cell with left and right neighbours is LineLR (3). Crossings with a footpath
    /// and with the railway have their own shapes.
    /// </summary>
    public enum RoadPointType
    {
        None = 0,
        Right = 1,
        Left = 2,
        LineLR = 3,
        Bottom = 4,
        Top = 8,
        LineUD = 12,
        CrossLR = 16,
        CrossTB = 17,
        CrossRailway = 18,
    }
}
