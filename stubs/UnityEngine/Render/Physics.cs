// Stand-in for the Unity engine (UnityEngine): Bounds, Ray, RaycastHit, Physics, Collider, BoxCollider.
// Physics.Raycast tests the oriented boxes of the enabled BoxColliders of active objects; no physics engine.
using System;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 extents { get; set; }

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }

        public bool Contains(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }

        public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.center - b.extents); Encapsulate(b.center + b.extents); }

        // The world-space axis-aligned box around this local box seen through t.
        internal Bounds ToWorld(Transform t)
        {
            Vector3 lo = min, hi = max;
            var world = new Bounds(t.TransformPoint(lo), Vector3.zero);
            for (int i = 1; i < 8; i++)
                world.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
            return world;
        }

    }

    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin { get; set; }
        public Vector3 direction => dir;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }

        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    /// <summary>
    /// Only the collider and the hit point are kept, while Unity's RaycastHit also gives the
    /// distance, the normal and other details of the hit.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray, out _, maxDistance, layerMask);
        }

        // Nearest hit among enabled BoxColliders of active objects whose layer is in layerMask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = maxDistance;
            foreach (BoxCollider c in Object.FindObjectsOfType(typeof(BoxCollider)))
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.IntersectRay(ray, out float d) && d <= best)
                {
                    best = d;
                    hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(d) };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The box is given even when the collider is disabled or its object is inactive, unlike
        /// Unity, which then gives an empty bounding box.
        /// </summary>
        public override Bounds bounds => new Bounds(center, size).ToWorld(transform);

        internal override void OnAttach()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                center = filter.sharedMesh.bounds.center;
                size = filter.sharedMesh.bounds.size;
            }
        }

        // Slab test in the collider's local space; t stays the world distance along the ray.
        // A ray starting inside the box does not hit it, as in Unity.
        internal bool IntersectRay(Ray ray, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0;
            if (!Slab(o.x, d.x, lo.x, hi.x, ref near, ref far) || !Slab(o.y, d.y, lo.y, hi.y, ref near, ref far)
                || !Slab(o.z, d.z, lo.z, hi.z, ref near, ref far) || near > far || near < 0) return false;
            distance = near;
            return true;
        }

        static bool Slab(float o, float d, float lo, float hi, ref float near, ref float far)
        {
            if (Math.Abs(d) < 1e-12f) return o >= lo && o <= hi;
            float t1 = (lo - o) / d, t2 = (hi - o) / d;
            near = Math.Max(near, Math.Min(t1, t2));
            far = Math.Min(far, Math.Max(t1, t2));
            return true;
        }
    }
}
