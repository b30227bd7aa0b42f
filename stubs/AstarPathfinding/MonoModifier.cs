// Stand-in for the A* Pathfinding Project: MonoModifier, a component that post-processes the
// paths of the Seeker it is registered with (Seeker.RegisterModifier).
using UnityEngine;

namespace Pathfinding
{
	public abstract class MonoModifier : MonoBehaviour
	{
		/// <summary>What the modifier needs from the path.</summary>
		public abstract ModifierData input { get; }

		/// <summary>What the modifier leaves in the path; the next modifier gets it as its source.</summary>
		public abstract ModifierData output { get; }

		public abstract void Apply(Path p, ModifierData source);
	}
}
