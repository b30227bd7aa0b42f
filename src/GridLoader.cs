/// <summary>
/// Layout limits of the map grid.
/// </summary>
public static class GridLoader
{
	/// <summary>
	/// How the map is split into areas.
	/// </summary>
	public static class AreasData
	{
		/// <summary>
		/// The highest area step (age) the town grows to; progress counts stop there.
		/// </summary>
		public const int _MAX_AREA_ = 20;
	}
}
