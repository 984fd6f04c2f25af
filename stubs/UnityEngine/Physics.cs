// Stand-in for Unity's physics queries (UnityEngine.PhysicsModule): colliders as simple world-space
// shapes (box as an axis-aligned box; rotation turns only the centre offset, scale is ignored) and
// the ray, line and sphere casts over the enabled colliders of active scene objects whose layer is
// in the mask, nearest first.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>Distance along the ray (direction normalized) where it enters this shape grown by
        /// pad, with the outward normal there; false when missed or when origin is already inside.</summary>
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float pad, out float distance, out Vector3 normal);
        internal abstract bool Contains(Vector3 point, float pad);
        internal Vector3 WorldCenter(Vector3 center) => transform.position + transform.rotation * center;
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Contains(Vector3 p, float pad)
        {
            var d = p - WorldCenter(center);
            return Math.Abs(d.x) <= size.x / 2 + pad && Math.Abs(d.y) <= size.y / 2 + pad && Math.Abs(d.z) <= size.z / 2 + pad;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float pad, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var c = WorldCenter(center);
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (var axis = 0; axis < 3; axis++)
            {
                float half = size[axis] / 2 + pad, lo = c[axis] - half, hi = c[axis] + half;
                if (Math.Abs(dir[axis]) < 1e-8f)
                {
                    if (origin[axis] < lo || origin[axis] > hi) return false;
                    continue;
                }
                float t1 = (lo - origin[axis]) / dir[axis], t2 = (hi - origin[axis]) / dir[axis];
                var n = Vector3.zero;
                n[axis] = -Math.Sign(dir[axis]);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin) { tMin = t1; normal = n; }
                tMax = Math.Min(tMax, t2);
            }
            if (tMin > tMax || tMin < 0f) return false;
            distance = tMin;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            // UseGlobal counts triggers just as Collide does, matching Unity's default
            // queriesHitTriggers of true; there is no global setting to change it.
            var triggers = q != QueryTriggerInteraction.Ignore;
            return EngineLoop.AllLiveGameObjects
                .Where(g => g.activeInHierarchy && (layerMask >> g.layer & 1) != 0)
                .SelectMany(g => g.GetComponents<Collider>())
                .Where(c => c.enabled && (triggers || !c.isTrigger));
        }

        // A sphere of the given radius (0 for a ray) moved along the ray: colliders it already
        // overlaps at the start give distance 0 and point zero, as Unity reports them.
        private static RaycastHit[] Sweep(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction q)
        {
            if (direction.sqrMagnitude < 1e-12f) return new RaycastHit[0];
            var dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders(layerMask, q))
            {
                if (radius > 0f && c.Contains(origin, radius))
                {
                    hits.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero });
                    continue;
                }
                if (!c.Cast(origin, dir, radius, out var distance, out var normal) || distance > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = distance, point = origin + dir * distance - normal * radius });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static bool First(RaycastHit[] hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Sweep(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Hits come back sorted nearest first in this stub, unlike Unity, which guarantees no
        /// order for SphereCastAll.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Sweep(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
    }
}
