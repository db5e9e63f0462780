// Stand-in for Unity's 2D physics as axis-aligned boxes: colliders, Rigidbody2D velocity moves, trigger/collision messages and Physics2D queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody
        {
            get { var rb = mGo.GetComponentInParent<Rigidbody2D>(true); return rb != null && rb.simulated ? rb : null; }
        }
        internal virtual Vector2 LocalSize => Vector2.zero;
        internal bool IsLive => mEnabled && !IsDead && EngineHost.Live(mGo);
        internal void Box(out Vector2 min, out Vector2 max)
        {
            var t = transform; var s = t.lossyScale;
            // Only the centre follows the transform's rotation, through TransformPoint. The
            // extents are just size times the absolute lossy scale, so a rotated box stays
            // axis-aligned here, while Unity's BoxCollider2D turns with its transform.
            Vector2 c = t.TransformPoint(offset), h = new Vector2(Math.Abs(LocalSize.x * s.x), Math.Abs(LocalSize.y * s.y)) * 0.5f;
            min = c - h; max = c + h;
        }
        public Bounds bounds
        {
            get { Box(out var a, out var b); var c = (a + b) * 0.5f; return new Bounds(new Vector3(c.x, c.y, transform.position.z), b - a); }
        }
        public bool OverlapPoint(Vector2 p) { Box(out var a, out var b); return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y; }
        /// <summary>
        /// Tests the two boxes as they are now, shared edges included; Unity answers from the
        /// contacts of the last physics update instead.
        /// </summary>
        public bool IsTouching(Collider2D other) => other != null && other != this && IsLive && other.IsLive && Physics2D.Overlaps(this, other, true);
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            int n = 0;
            if (!IsLive) return 0;
            var body = attachedRigidbody;
            foreach (var c in Physics2D.LiveColliders())
            {
                if (n >= results.Length) break;
                if (c == this || body != null && c.attachedRigidbody == body) continue;
                if (c.isTrigger && !contactFilter.useTriggers) continue;
                if (contactFilter.useLayerMask && (contactFilter.layerMask.value & 1 << c.mGo.layer) == 0) continue;
                if (Physics2D.Overlaps(this, c, false)) results[n++] = c;
            }
            return n;
        }
        /// <summary>
        /// Takes every live collider whose box touches this one, trigger or not and with or without
        /// a body on either side, testing the boxes as they are now. Unity lists the contacts found
        /// in the last physics update, where two colliders without bodies never touch.
        /// </summary>
        public int GetContacts(Collider2D[] colliders)
        {
            int n = 0;
            if (!IsLive) return 0;
            foreach (var c in Physics2D.LiveColliders())
                if (n < colliders.Length && c != this && Physics2D.Overlaps(this, c, true)) colliders[n++] = c;
            return n;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    // Moves by its velocity each physics step, stopping at solid boxes without a body (Physics2D.Step); no forces.
    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public bool simulated { get; set; } = true;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public float fraction { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public Collider2D otherCollider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public static bool queriesHitTriggers { get; set; } = true;
        static readonly Dictionary<(int, int), (Collider2D a, Collider2D b)> sContacts = new Dictionary<(int, int), (Collider2D, Collider2D)>();

        internal static void Reset() { queriesHitTriggers = true; sContacts.Clear(); sCacheVersion = -1; }
        static List<Collider2D> sCache = new List<Collider2D>(); static int sCacheVersion = -1;
        internal static List<Collider2D> LiveColliders()
        {
            if (sCacheVersion != EngineHost.sVersion)
            {
                sCache = new List<Collider2D>();
                foreach (var go in EngineHost.LiveObjects())
                    if (go.activeInHierarchy) foreach (var c in go.mComps) if (c is Collider2D col && col.IsLive) sCache.Add(col);
                sCacheVersion = EngineHost.sVersion;
            }
            return sCache.FindAll(c => c.IsLive);
        }
        internal static bool Overlaps(Collider2D a, Collider2D b, bool touching)
        {
            a.Box(out var a0, out var a1); b.Box(out var b0, out var b1);
            return touching ? a0.x <= b1.x && b0.x <= a1.x && a0.y <= b1.y && b0.y <= a1.y
                            : a0.x < b1.x && b0.x < a1.x && a0.y < b1.y && b0.y < a1.y;
        }

        // One physics step: bodies move by their velocity, then enter/stay/exit messages go out for pairs with a body on one side.
        internal static void Step(float dt)
        {
            foreach (var go in EngineHost.LiveObjects())
                foreach (var c in go.mComps.ToArray())
                    if (c is Rigidbody2D rb && rb.simulated && go.activeInHierarchy && rb.velocity != Vector2.zero)
                    {
                        // Constraints are not applied: they stop drift, and nothing here pushes; a script's velocity
                        // still moves the body (the player's grab walk freezes X and walks by velocity).
                        rb.transform.position += (Vector3)Block(rb, rb.velocity * dt);
                    }
            var cols = LiveColliders();
            var bodies = cols.ConvertAll(c => c.attachedRigidbody);
            var lo = new Vector2[cols.Count]; var hi = new Vector2[cols.Count];
            for (int i = 0; i < cols.Count; i++) cols[i].Box(out lo[i], out hi[i]);
            var now = new Dictionary<(int, int), (Collider2D, Collider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (bodies[i] == null && bodies[j] == null || bodies[i] == bodies[j]) continue;
                    // Solid pairs only report touching boxes (OnCollision*2D); nothing pushes them apart.
                    bool hit = a.isTrigger || b.isTrigger
                        ? lo[i].x < hi[j].x && lo[j].x < hi[i].x && lo[i].y < hi[j].y && lo[j].y < hi[i].y
                        : lo[i].x <= hi[j].x && lo[j].x <= hi[i].x && lo[i].y <= hi[j].y && lo[j].y <= hi[i].y;
                    if (hit) now[a.mId < b.mId ? (a.mId, b.mId) : (b.mId, a.mId)] = (a, b);
                }
            var old = new Dictionary<(int, int), (Collider2D a, Collider2D b)>(sContacts);
            sContacts.Clear();
            foreach (var kv in now) sContacts[kv.Key] = kv.Value;
            foreach (var kv in now) Send(kv.Value.Item1, kv.Value.Item2, old.ContainsKey(kv.Key) ? "Stay2D" : "Enter2D");
            foreach (var kv in old) if (!now.ContainsKey(kv.Key)) Send(kv.Value.a, kv.Value.b, "Exit2D");
        }
        // The body's own solid boxes stop against solid boxes that have no body (walls), as Unity's contacts do; no push, no bounce.
        static Vector2 Block(Rigidbody2D rb, Vector2 d)
        {
            var cols = LiveColliders();
            var v = d;
            foreach (var o in cols.FindAll(c => !c.isTrigger && c.attachedRigidbody == rb))
            {
                o.Box(out var a0, out var a1);
                foreach (var w in cols.FindAll(c => !c.isTrigger && c.attachedRigidbody == null))
                {
                    w.Box(out var b0, out var b1);
                    bool xs = a0.x < b1.x && b0.x < a1.x, ys = a0.y < b1.y && b0.y < a1.y;
                    if (ys && !xs) d.x = d.x > 0 && a1.x <= b0.x ? Math.Min(d.x, b0.x - a1.x) : d.x < 0 && a0.x >= b1.x ? Math.Max(d.x, b1.x - a0.x) : d.x;
                    if (xs && !ys) d.y = d.y > 0 && a1.y <= b0.y ? Math.Min(d.y, b0.y - a1.y) : d.y < 0 && a0.y >= b1.y ? Math.Max(d.y, b1.y - a0.y) : d.y;
                }
            }
            // A stopped axis loses its velocity.
            if (d != v) rb.velocity = new Vector2(d.x != v.x ? 0 : rb.velocity.x, d.y != v.y ? 0 : rb.velocity.y);
            return d;
        }
        // A destroyed collider gets nothing, but its partner still hears of the exit (as with callbacksOnDisable).
        static void Send(Collider2D a, Collider2D b, string what)
        {
            if (a) SendTo(a, b, what);
            if (b) SendTo(b, a, what);
        }
        // To the collider's object, and to its body's object when that is another one.
        static void SendTo(Collider2D self, Collider2D other, string what)
        {
            bool trig = self.isTrigger || other.isTrigger;
            object arg = trig ? other : new Collision2D { collider = other, otherCollider = self };
            string msg = (trig ? "OnTrigger" : "OnCollision") + what;
            var go = self.mGo;
            EngineHost.SendToObject(go, msg, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.mGo != go && self) EngineHost.SendToObject(rb.mGo, msg, arg);
        }

        static bool Query(Collider2D c, int layerMask) => (layerMask & 1 << c.mGo.layer) != 0 && (queriesHitTriggers || !c.isTrigger);

        /// <summary>
        /// The angle argument is ignored, so the query box is always axis-aligned, unlike Unity,
        /// which turns the box by that angle.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            int n = 0;
            Vector2 a0 = point - size * 0.5f, a1 = point + size * 0.5f;
            foreach (var c in LiveColliders())
            {
                if (n >= results.Length) break;
                if (!Query(c, layerMask)) continue;
                c.Box(out var b0, out var b1);
                if (a0.x <= b1.x && b0.x <= a1.x && a0.y <= b1.y && b0.y <= a1.y) results[n++] = c;
            }
            return n;
        }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers) =>
            LiveColliders().FindAll(c => Query(c, layerMask) && c.OverlapPoint(point)).ToArray();

        // The nearest box the segment meets (a start inside a box hits it at fraction 0).
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
        {
            var best = new RaycastHit2D(); float bestT = float.MaxValue;
            var d = end - start;
            foreach (var c in LiveColliders())
            {
                if (!Query(c, layerMask)) continue;
                c.Box(out var b0, out var b1);
                float t0 = 0, t1 = 1; bool hit = true;
                for (int k = 0; k < 2 && hit; k++)
                {
                    float s = k == 0 ? start.x : start.y, dd = k == 0 ? d.x : d.y, lo = k == 0 ? b0.x : b0.y, hi = k == 0 ? b1.x : b1.y;
                    if (Math.Abs(dd) < 1e-9f) { if (s < lo || s > hi) hit = false; continue; }
                    float u0 = (lo - s) / dd, u1 = (hi - s) / dd;
                    if (u0 > u1) (u0, u1) = (u1, u0);
                    t0 = Math.Max(t0, u0); t1 = Math.Min(t1, u1);
                    if (t0 > t1) hit = false;
                }
                if (hit && t0 < bestT)
                {
                    bestT = t0;
                    best = new RaycastHit2D { collider = c, point = start + d * t0, fraction = t0, distance = d.magnitude * t0 };
                }
            }
            return best;
        }
    }
}
