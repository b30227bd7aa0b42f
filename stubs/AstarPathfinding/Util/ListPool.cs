// Stand-in for the A* Pathfinding Project: Pathfinding.Util.ListPool, reusable lists.
using System.Collections.Generic;

namespace Pathfinding.Util
{
	public static class ListPool<T>
	{
		private static readonly Stack<List<T>> pool = new Stack<List<T>>();

		/// <summary>An empty list, reused from the pool when one was released.</summary>
		public static List<T> Claim()
		{
			return pool.Count > 0 ? pool.Pop() : new List<T>();
		}

		/// <summary>Empties the list and keeps it for a later Claim; the caller must not use it afterwards.</summary>
		public static void Release(List<T> list)
		{
			list.Clear();
			pool.Push(list);
		}
	}
}
