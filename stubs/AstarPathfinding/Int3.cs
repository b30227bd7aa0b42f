// Stand-in for the A* Pathfinding Project: Int3, a node position in whole millimetres.
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		/// <summary>Units per world unit.</summary>
		internal const int Precision = 1000;

		public int x;
		public int y;
		public int z;

		internal Int3(int _x, int _y, int _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		internal static Int3 FromWorld(Vector3 _position)
		{
			return new Int3(Mathf.RoundToInt(_position.x * Precision), Mathf.RoundToInt(_position.y * Precision), Mathf.RoundToInt(_position.z * Precision));
		}

		public static implicit operator Vector3(Int3 _position)
		{
			return new Vector3(_position.x / (float)Precision, _position.y / (float)Precision, _position.z / (float)Precision);
		}
	}
}
