// Stand-in for Unity's 2D physics: box colliders, a Rigidbody2D that moves by its velocity and
// is stopped by solid colliders, collision and trigger messages, overlap queries and ignore lists.
// No gravity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal abstract Vector2 HalfSize { get; }
        /// <summary>
        /// Center and HalfSize ignore the transform's rotation and scale, which in Unity turn and
        /// resize the box.
        /// </summary>
        internal Vector2 Center => (Vector2)transform.position + offset;
        internal Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 HalfSize => size * 0.5f;
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;
        // Set in the prefab: how fast the body slows down on its own.
        public float linearDamping;
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public static class LayerMask
    {
        static readonly string[] builtInLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        // The project defines no layers of its own.
        public static int NameToLayer(string layerName) => Array.IndexOf(builtInLayers, layerName);
    }

    public static class Physics2D
    {
        const float Skin = 1e-4f;
        static readonly HashSet<(Collider2D, Collider2D)> ignoredPairs = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static HashSet<(Collider2D, Collider2D)> solidContacts = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> triggerContacts = new HashSet<(Collider2D, Collider2D)>();

        static (Collider2D, Collider2D) Pair(Collider2D a, Collider2D b) => a.instanceId < b.instanceId ? (a, b) : (b, a);

        public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
        {
            if (ignore) ignoredPairs.Add(Pair(a, b));
            else ignoredPairs.Remove(Pair(a, b));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) ignoredLayers.Add(key);
            else ignoredLayers.Remove(key);
        }

        /// <summary>
        /// Every layer is searched here, including Ignore Raycast, which Unity's default layer mask
        /// leaves out.
        /// </summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) =>
            ActiveColliders().Where(c =>
            {
                Vector2 min = c.Center - c.HalfSize, max = c.Center + c.HalfSize;
                var closest = new Vector2(Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y));
                return (closest - point).sqrMagnitude < radius * radius;
            }).ToArray();

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle) =>
            ActiveColliders().Where(c => Overlaps(c.Center, c.HalfSize, point, size * 0.5f)).ToArray();

        static List<Collider2D> ActiveColliders() =>
            EngineLoop.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<Collider2D>()).Where(c => c.enabled).ToList();

        static bool Overlaps(Vector2 centerA, Vector2 halfA, Vector2 centerB, Vector2 halfB) =>
            Math.Abs(centerA.x - centerB.x) < halfA.x + halfB.x - Skin &&
            Math.Abs(centerA.y - centerB.y) < halfA.y + halfB.y - Skin;

        static bool Overlaps(Collider2D a, Collider2D b) => Overlaps(a.Center, a.HalfSize, b.Center, b.HalfSize);

        static bool Ignored(Collider2D a, Collider2D b) =>
            ignoredPairs.Contains(Pair(a, b)) ||
            ignoredLayers.Contains((Math.Min(a.gameObject.layer, b.gameObject.layer), Math.Max(a.gameObject.layer, b.gameObject.layer)));

        static bool Alive(Collider2D c) => c && c.enabled && c.gameObject.activeInHierarchy;

        internal static void Simulate(float deltaTime)
        {
            var colliders = ActiveColliders();
            var touching = new HashSet<(Collider2D, Collider2D)>();
            foreach (var body in colliders.Select(c => c.attachedRigidbody).Where(b => b != null).Distinct().ToList())
            {
                if (!body) continue;
                body.linearVelocity *= 1f / (1f + deltaTime * body.linearDamping);
                var own = body.gameObject.components.OfType<Collider2D>().Where(c => !c.isTrigger && c.enabled).ToList();
                // One axis at a time, so a body slides along a wall it touches.
                for (int axis = 0; axis < 2; axis++)
                {
                    float step = (axis == 0 ? body.linearVelocity.x : body.linearVelocity.y) * deltaTime;
                    if (step == 0f) continue;
                    Vector3 from = body.transform.position;
                    body.transform.position = from + (axis == 0 ? new Vector3(step, 0f, 0f) : new Vector3(0f, step, 0f));
                    var hits = (from mine in own
                                from other in colliders
                                where Alive(other) && !other.isTrigger && other.gameObject != body.gameObject && !Ignored(mine, other) && Overlaps(mine, other)
                                select (mine, other)).ToList();
                    if (hits.Count == 0) continue;
                    body.transform.position = from;
                    var velocity = body.linearVelocity;
                    if (axis == 0) velocity.x = 0f; else velocity.y = 0f;
                    body.linearVelocity = velocity;
                    foreach (var (mine, other) in hits)
                    {
                        var pair = Pair(mine, other);
                        if (!touching.Add(pair) || solidContacts.Contains(pair)) continue;
                        // Only the enter message is sent for solid contacts here, while Unity also
                        // sends OnCollisionStay2D while the colliders touch and OnCollisionExit2D
                        // when they part.
                        mine.gameObject.SendToAll("OnCollisionEnter2D", new Collision2D { collider = other });
                        other.gameObject.SendToAll("OnCollisionEnter2D", new Collision2D { collider = mine });
                    }
                }
            }
            solidContacts = touching;

            // Trigger overlaps that involve a Rigidbody2D.
            colliders = ActiveColliders();
            var overlapping = new HashSet<(Collider2D, Collider2D)>();
            foreach (var mine in colliders.Where(c => c.attachedRigidbody != null))
                foreach (var other in colliders)
                    if (other.gameObject != mine.gameObject && (mine.isTrigger || other.isTrigger) && !Ignored(mine, other) && Overlaps(mine, other))
                        overlapping.Add(Pair(mine, other));
            var previous = triggerContacts;
            triggerContacts = overlapping;
            foreach (var (a, b) in overlapping)
            {
                string message = previous.Contains((a, b)) ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                if (Alive(a) && Alive(b)) a.gameObject.SendToAll(message, b);
                if (Alive(a) && Alive(b)) b.gameObject.SendToAll(message, a);
            }
            foreach (var (a, b) in previous.Where(p => !overlapping.Contains(p)))
            {
                if (a) a.gameObject.SendToAll("OnTriggerExit2D", b);
                if (b) b.gameObject.SendToAll("OnTriggerExit2D", a);
            }
        }

        internal static void Reset()
        {
            ignoredPairs.Clear();
            ignoredLayers.Clear();
            solidContacts.Clear();
            triggerContacts.Clear();
        }
    }
}
