// Stand-in for UnityEngine.Physics (Unity engine): ray casts against the world-space axis-aligned bounds of the
// enabled colliders (triggers included, as Unity's default) on active objects, honouring the layer mask; hits
// nearest first.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            Vector3 dir = ray.direction.normalized;
            foreach (var root in Engine.Roots)
                foreach (var col in root.GetComponentsInChildren<Collider>())
                {
                    if (!col.enabled || (layerMask & (1 << col.gameObject.layer)) == 0) continue;
                    float distance;
                    if (IntersectBox(col.bounds, ray.origin, dir, out distance) && distance <= maxDistance)
                        hits.Add(new RaycastHit { collider = col, distance = distance, point = ray.origin + dir * distance });
                }
            // This stub sorts the hits nearest first; Unity's RaycastAll returns its hits in no
            // set order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        /// <summary>Slab test: the distance along dir at which the ray enters the box (0 if it starts inside).</summary>
        static bool IntersectBox(Bounds b, Vector3 origin, Vector3 dir, out float distance)
        {
            float tMin = 0f, tMax = float.PositiveInfinity;
            Vector3 min = b.min, max = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = dir[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min[axis] || o > max[axis]) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                tMin = Mathf.Max(tMin, t1);
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) { distance = 0f; return false; }
            }
            // This stub reports a ray that starts inside a box as a hit at distance 0; Unity's ray
            // casts do not detect colliders that contain the ray's origin.
            distance = tMin;
            return true;
        }
    }
}
