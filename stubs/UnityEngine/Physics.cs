// Stand-in for Unity's physics queries (UnityEngine.PhysicsModule): colliders as simple world-space
// shapes (box as an axis-aligned box, sphere, capsule; rotation turns only the centre offset and the
// capsule's axis, scale is ignored) and the ray, line and sphere casts over the enabled colliders of
// active scene objects whose layer is in the mask, nearest first.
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

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule lies along: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;

        private void Segment(out Vector3 a, out Vector3 b)
        {
            var axis = Vector3.zero;
            axis[direction] = 1f;
            var half = transform.rotation * axis * Math.Max(0f, height / 2 - radius);
            var c = WorldCenter(center);
            a = c - half;
            b = c + half;
        }

        internal override bool Contains(Vector3 p, float pad)
        {
            Segment(out var a, out var b);
            return (p - Physics.ClosestOnSegment(a, b, p)).magnitude <= radius + pad;
        }

        // The ray against the side (a cylinder) and the two end spheres, nearest entry.
        internal override bool Cast(Vector3 origin, Vector3 dir, float pad, out float distance, out Vector3 normal)
        {
            Segment(out var a, out var b);
            float r = radius + pad, best = float.PositiveInfinity;
            distance = 0f;
            normal = Vector3.zero;
            if (Contains(origin, pad)) return false;
            var ab = b - a;
            var len = ab.magnitude;
            if (len > 1e-6f)
            {
                var axis = ab / len;
                var ao = origin - a;
                var dPerp = dir - axis * Vector3.Dot(dir, axis);
                var oPerp = ao - axis * Vector3.Dot(ao, axis);
                float qa = Vector3.Dot(dPerp, dPerp), qb = 2 * Vector3.Dot(dPerp, oPerp), qc = Vector3.Dot(oPerp, oPerp) - r * r;
                var disc = qb * qb - 4 * qa * qc;
                if (qa > 1e-8f && disc >= 0f)
                {
                    var t = (-qb - (float)Math.Sqrt(disc)) / (2 * qa);
                    var along = Vector3.Dot(ao + dir * t, axis);
                    if (t >= 0f && along >= 0f && along <= len)
                    {
                        best = t;
                        normal = (oPerp + dPerp * t).normalized;
                    }
                }
            }
            foreach (var end in new[] { a, b })
                if (Physics.RaySphere(origin, dir, end, r, out var t, out var n) && t < best) { best = t; normal = n; }
            if (float.IsPositiveInfinity(best)) return false;
            distance = best;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 c, float r, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            var oc = origin - c;
            float b = Vector3.Dot(oc, dir), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            var disc = b * b - cc;
            if (disc < 0f) return false;
            var t = -b - (float)Math.Sqrt(disc);
            if (t < 0f) return false;
            distance = t;
            normal = (origin + dir * t - c).normalized;
            return true;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            var l2 = Vector3.Dot(ab, ab);
            return l2 < 1e-8f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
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
                    hits.Add(new RaycastHit { collider = c, distance = 0f, point = Vector3.zero, normal = -dir });
                    continue;
                }
                if (!c.Cast(origin, dir, radius, out var distance, out var normal) || distance > maxDistance) continue;
                hits.Add(new RaycastHit { collider = c, distance = distance, normal = normal, point = origin + dir * distance - normal * radius });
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

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Sweep(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction);
    }
}
