// Stand-in for Unity's 2D physics: axis-aligned BoxCollider2D, ray and circle queries with layer
// masks, and Rigidbody2D bodies that fall, are pushed out of solid boxes and report new contacts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Terrain", "Enemies", "Collectible" };
        /// <summary>
        /// Layers come only from this fixed table, not from a project's settings; as in Unity, an
        /// unknown name gives -1.
        /// </summary>
        public static int NameToLayer(string layerName) => System.Array.IndexOf(names, layerName);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal virtual Vector2 Half => Vector2.zero;
        internal Vector2 Center => (Vector2)transform.position + (Vector2)Vector3.Scale(transform.lossyScale, offset);
        internal Vector2 Min => Center - Half;
        internal Vector2 Max => Center + Half;
        internal bool Active => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        internal override Vector2 Half { get { var s = transform.lossyScale; return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) / 2; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public float distance;
        public Vector2 point;
    }

    public struct ContactPoint2D { public Vector2 point; }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        internal ContactPoint2D contact;
        /// <summary>
        /// The index is ignored: every call returns the one contact recorded when the touch began,
        /// where Unity returns the contact at that index.
        /// </summary>
        public ContactPoint2D GetContact(int index) => contact;
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float gravityScale = 1;
        public bool isKinematic;
        public float mass = 1;
        Vector2 force;
        HashSet<Collider2D> contacts = new HashSet<Collider2D>();

        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }

        public void AddForce(Vector2 f, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) velocity += f / mass;
            else force += f;
        }

        internal void Step(float dt)
        {
            if (!isKinematic) velocity += (Physics2D.gravity * gravityScale + force / mass) * dt;
            force = Vector2.zero;
            var moved = velocity * dt;
            transform.position += (Vector3)moved;
            if (isKinematic) return;
            var own = gameObject.GetComponentsInChildrenAll<BoxCollider2D>().Where(c => c.Active && !c.isTrigger).ToList();
            var touched = new Dictionary<Collider2D, Vector2>();
            foreach (var other in Engine.colliders.ToList())
            {
                if (!other.Active || other.isTrigger || own.Contains(other) || other.transform.IsChildOf(transform)) continue;
                foreach (var mine in own)
                {
                    float ox = Mathf.Min(mine.Max.x, other.Max.x) - Mathf.Max(mine.Min.x, other.Min.x);
                    float oy = Mathf.Min(mine.Max.y, other.Max.y) - Mathf.Max(mine.Min.y, other.Min.y);
                    if (ox <= 1e-4f || oy <= 1e-4f) continue;
                    var point = new Vector2(Mathf.Max(mine.Min.x, other.Min.x) + ox / 2, Mathf.Max(mine.Min.y, other.Min.y) + oy / 2);
                    // Pushed out along the side it came in by: a box that was above or below the other before
                    // this move goes back vertically (no snag on the seams of a row of boxes), one beside it
                    // sideways, else along the smaller overlap.
                    float oxBefore = Mathf.Min(mine.Max.x - moved.x, other.Max.x) - Mathf.Max(mine.Min.x - moved.x, other.Min.x);
                    float oyBefore = Mathf.Min(mine.Max.y - moved.y, other.Max.y) - Mathf.Max(mine.Min.y - moved.y, other.Min.y);
                    if (oyBefore > 1e-4f && (oxBefore <= 1e-4f || ox < oy))
                    {
                        float s = Mathf.Sign(mine.Center.x - other.Center.x);
                        transform.position += new Vector3(s * ox, 0, 0);
                        if (velocity.x * s < 0) velocity.x = 0;
                    }
                    else
                    {
                        float s = Mathf.Sign(mine.Center.y - other.Center.y);
                        transform.position += new Vector3(0, s * oy, 0);
                        if (velocity.y * s < 0) velocity.y = 0;
                    }
                    touched[other] = point;
                }
            }
            foreach (var pair in touched.Where(p => !contacts.Contains(p.Key)).ToList())
            {
                var col = new Collision2D { collider = pair.Key, contact = new ContactPoint2D { point = pair.Value } };
                // Only components on this body's own GameObject get OnCollisionEnter2D; Unity also
                // sends it to the object that was hit.
                foreach (var c in gameObject.components.ToList()) Engine.Send(c, "OnCollisionEnter2D", col);
                if (isKinematic || destroyed) break;
            }
            contacts = new HashSet<Collider2D>(touched.Keys);
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public const int AllLayers = ~0;

        static IEnumerable<Collider2D> Query(int mask) => Engine.colliders.ToList().Where(c => c.Active && (mask & (1 << c.gameObject.layer)) != 0);

        /// <summary>
        /// The default mask is every layer, Ignore Raycast included, while Unity's default skips
        /// that layer.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = AllLayers)
        {
            var best = new RaycastHit2D();
            var d = direction.normalized;
            foreach (var c in Query(layerMask))
                if (RayBox(origin, d, c, out float t) && t <= distance + 1e-5f && (best.collider == null || t < best.distance))
                    best = new RaycastHit2D { collider = c, distance = t, point = origin + d * t };
            return best;
        }

        static bool RayBox(Vector2 o, Vector2 d, Collider2D c, out float t)
        {
            Vector2 min = c.Min, max = c.Max;
            t = 0;
            if (o.x > min.x && o.x < max.x && o.y > min.y && o.y < max.y) return true;
            float tmin = 0, tmax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (Mathf.Abs(da) < 1e-8f) { if (oa < lo || oa > hi) return false; continue; }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
            }
            if (d == Vector2.zero || tmin > tmax) return false;
            t = tmin;
            return true;
        }

        public static Vector2 ClosestPoint(Vector2 position, Collider2D collider) =>
            new Vector2(Mathf.Clamp(position.x, collider.Min.x, collider.Max.x), Mathf.Clamp(position.y, collider.Min.y, collider.Max.y));

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = AllLayers) =>
            Query(layerMask).Where(c => (ClosestPoint(point, c) - point).magnitude <= radius).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = AllLayers) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = AllLayers)
        {
            var all = OverlapCircleAll(point, radius, layerMask);
            int n = Mathf.Clamp(all.Length, 0, results.Length);
            System.Array.Copy(all, results, n);
            return n;
        }

        internal static void Step()
        {
            foreach (var rb in Engine.components.OfType<Rigidbody2D>().ToList())
                if (!rb.destroyed && rb.gameObject.activeInHierarchy) rb.Step(Time.fixedDeltaTime);
        }
    }

    internal static class HierarchyExtensions
    {
        internal static IEnumerable<T> GetComponentsInChildrenAll<T>(this GameObject g) => g.transform.Walk().SelectMany(t => t.gameObject.components.OfType<T>());
        internal static bool IsChildOf(this Transform t, Transform parent) { for (; t != null; t = t.parent) if (t == parent) return true; return false; }
    }
}
