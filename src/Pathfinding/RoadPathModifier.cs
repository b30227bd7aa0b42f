/*
 * Path modifier that shifts each point of a pathfinding result sideways from its direction of
 * travel. Apply swaps p.vectorPath for the list built by OffsetPath and returns the old list to
 * ListPool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;
using Pathfinding.Util;

namespace Pathfinding {
	[System.Serializable]
	public class RoadPathModifier : MonoModifier {
        public Vector3 AbsoluteOffsetX=new Vector3(0, 0.2f,0);
        public Vector3 AbsoluteOffsetZ=new Vector3(0.2f, 0, 0);
        public float Offset = 0.5f;

		public override ModifierData input { get { return ModifierData.All; } }
		public override ModifierData output { get { return ModifierData.VectorPath | ModifierData.StrictVectorPath ; } }

		public override void Apply (Path p, ModifierData source) {
        
			if (p.vectorPath == null) {
				Debug.LogWarning ("Can't process NULL path (has another modifier logged an error?)");
				return;
			}

			List<Vector3> pDic = null;
			pDic = OffsetPath (p.vectorPath);
			
			if ( (object)pDic != (object)p.vectorPath ) {
				ListPool<Vector3>.Release (p.vectorPath);
				p.vectorPath = pDic;
			}



			
		}

        /// <summary>
        /// Returns a pooled list of path.Count + 1 points: the first input point unshifted, then
        /// every point shifted. At least two points are needed, because index 1 is read when i is
        /// 0.
        /// </summary>
        public List<Vector3> OffsetPath(List<Vector3> path)
        {	
			
			List<Vector3> filteredPath2 = ListPool<Vector3>.Claim();

			
            filteredPath2.Add(path[0]);
			for (int i=0;i<path.Count;i++)
            {
                Vector3 dir;
                
				if (i == 0)
				{
					dir = path[i+1] - path[i];
				}
				else
				{
					dir = path[i] - path[i-1];
				}
                Vector3 dir2;

				if (i == 0)
				{
					dir2 = path.GetClamped (i+1) - path.GetClamped(i);
				}
				else
				{
					// Smoothed heading: 30% of the span two points ahead plus 70% of the span
					// around the point; GetClamped keeps the indexes inside the list.
					dir2 = (	path.GetClamped (i+2) - path.GetClamped(i)) * 0.3f +
						(	path.GetClamped (i+1) - path.GetClamped(i-1)) * 0.7f;
				}


				dir.Normalize();
                dir2.Normalize();

                // normDir is dir turned 90 degrees in the x–z plane. The factor is 1 minus three
                // times a positive dot with dir2, or 1 plus twice the size of a negative dot: a
                // dot of 0.2 gives 0.4, and -0.2 gives 1.4.
                Vector3 normDir = new Vector3(dir.z, 0, -dir.x);
                var angle = 1 - Mathf.Max(Vector3.Dot(normDir, dir2), 0) * 3 - Mathf.Min(Vector3.Dot(normDir, dir2), 0) * 2;
                              
                // The shift is dir2's perpendicular scaled by Offset and that factor, plus
                // AbsoluteOffsetX and AbsoluteOffsetZ weighted by how far dir runs along x and z.
                dir = new Vector3(dir2.z, 0, -dir2.x) * Offset * angle
                    + AbsoluteOffsetX * Mathf.Abs(Vector3.Dot(dir, Vector3.right))
                    + AbsoluteOffsetZ * Mathf.Abs(Vector3.Dot(dir, Vector3.forward));

                filteredPath2.Add(path[i]+ dir);
            }
           
            return filteredPath2;
        }
	}
}
