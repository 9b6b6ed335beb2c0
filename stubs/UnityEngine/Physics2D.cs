// Stand-in for the Unity engine's 2D physics: Rigidbody2D, box and circle colliders, Collision2D,
// Physics2D and LayerMask. Each fixed step moves the bodies by their velocity, then each new
// contact sends OnTriggerEnter2D (either is a trigger) or OnCollisionEnter2D, once per contact until
// the two part; while solid colliders touch, a dynamic body is pushed out and reflects off the other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    /// <summary>
    /// This stub's body has no mass or gravity, so it moves only by its velocity; Unity's default
    /// dynamic body also falls under gravity.
    /// </summary>
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public bool isKinematic;
        public bool simulated = true;
        internal Vector2? moveTarget;

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// Mass is ignored here, as if it were 1; Unity divides the force or impulse by the body's
        /// mass.
        /// </summary>
        public void AddForce(Vector2 _force, ForceMode2D _mode = ForceMode2D.Force)
        {
            if (!isKinematic)
            {
                velocity += _mode == ForceMode2D.Impulse ? _force : _force * Time.fixedDeltaTime;
            }
        }

        public void MovePosition(Vector2 _position) => moveTarget = _position;
    }

    public class Collider2D : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        internal Vector2 center => transform.position;
        /// <summary>
        /// Only a Rigidbody2D on the same object counts here; Unity also attaches a collider to a
        /// Rigidbody2D on a parent.
        /// </summary>
        internal Rigidbody2D body => GetComponent<Rigidbody2D>();
        internal virtual Vector2 extents => Vector2.zero;
        internal virtual float worldRadius => -1;
        public Bounds bounds => new Bounds(center, worldRadius >= 0 ? new Vector3(worldRadius * 2, worldRadius * 2) : (Vector3)(extents * 2));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
        // The box follows the SpriteRenderer's size, as a tiled sprite's collider does.
        public bool autoTiling;

        internal override Vector2 extents
        {
            get
            {
                Vector2 s = autoTiling && GetComponent<SpriteRenderer>() ? GetComponent<SpriteRenderer>().size : size;
                return Vector3.Scale(s, transform.lossyScale) * 0.5f;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override float worldRadius => radius * Math.Max(Math.Abs(transform.lossyScale.x), Math.Abs(transform.lossyScale.y));
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public Collider2D collider;
    }

    public static class LayerMask
    {
        public static string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public static int NameToLayer(string _name) => Array.IndexOf(names, _name);
    }

    public static class Physics2D
    {
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(Collider2D, Collider2D)> ignored = new HashSet<(Collider2D, Collider2D)>();
        static HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

        internal static void Reset()
        {
            contacts.Clear();
            ignored.Clear();
        }

        /// <summary>
        /// Passing false does nothing in this stub, unlike Unity, where it makes the pair collide
        /// again.
        /// </summary>
        public static void IgnoreCollision(Collider2D _a, Collider2D _b, bool _ignore = true)
        {
            if (_ignore)
            {
                ignored.Add((_a, _b));
                ignored.Add((_b, _a));
            }
        }

        public static void IgnoreLayerCollision(int _a, int _b, bool _ignore = true)
        {
            if (_ignore)
            {
                ignoredLayers.Add((_a, _b));
                ignoredLayers.Add((_b, _a));
            }
        }

        public static Collider2D[] OverlapCircleAll(Vector2 _point, float _radius)
        {
            return Live().Where(c => Overlap(_point, _radius, c, out _, out _)).ToArray();
        }

        static List<Collider2D> Live() => Engine.Live<Collider2D>().Where(c => c.enabled).ToList();

        static bool IsDynamic(Rigidbody2D _body) => _body && !_body.isKinematic;

        internal static void Simulate(float _dt)
        {
            foreach (Rigidbody2D b in Engine.Live<Rigidbody2D>())
            {
                if (b.simulated)
                {
                    b.position = b.moveTarget ?? b.position + b.velocity * _dt;
                }
                b.moveTarget = null;
            }
            var now = new HashSet<(Collider2D, Collider2D)>();
            List<Collider2D> colliders = Live();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    Rigidbody2D ra = a.body, rb = b.body;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if ((!ra && !rb) || (ra && !ra.simulated) || (rb && !rb.simulated) || a.gameObject == b.gameObject
                        || ignored.Contains((a, b)) || ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))
                        || (!trigger && !IsDynamic(ra) && !IsDynamic(rb)))
                    {
                        continue;
                    }
                    if (!Overlap(a, b, out Vector2 normal, out float depth))
                    {
                        continue;
                    }
                    now.Add((a, b));
                    if (!trigger)
                    {
                        Bounce(ra, normal, IsDynamic(rb) ? depth / 2 : depth);
                        Bounce(rb, -normal, IsDynamic(ra) ? depth / 2 : depth);
                    }
                    if (contacts.Contains((a, b)))
                    {
                        continue;
                    }
                    if (trigger)
                    {
                        Send(a, "OnTriggerEnter2D", b);
                        Send(b, "OnTriggerEnter2D", a);
                        continue;
                    }
                    Send(a, "OnCollisionEnter2D", new Collision2D { gameObject = b.gameObject, collider = b });
                    Send(b, "OnCollisionEnter2D", new Collision2D { gameObject = a.gameObject, collider = a });
                }
            }
            contacts = now;
        }

        static void Bounce(Rigidbody2D _body, Vector2 _normal, float _depth)
        {
            if (!IsDynamic(_body))
            {
                return;
            }
            float along = Vector2.Dot(_body.velocity, _normal);
            if (along < 0)
            {
                // The velocity is mirrored about the normal with no loss of speed. Unity bounces
                // like this only with a bounciness of 1; by default the body does not rebound.
                _body.velocity -= _normal * (2 * along);
            }
            _body.position += _normal * _depth;
        }

        static void Send(Collider2D _to, string _message, object _arg)
        {
            foreach (Component c in _to.gameObject.components.ToArray())
            {
                // Disabled behaviours are skipped here, but Unity still sends collision messages
                // to disabled MonoBehaviours.
                if (c is MonoBehaviour m && m.isActiveAndEnabled && _to.gameObject.activeInHierarchy)
                {
                    m.SendMessage(_message, _arg);
                }
            }
        }

        // The normal points from _b toward _a; depth is how far _a must move along it to part.
        static bool Overlap(Collider2D _a, Collider2D _b, out Vector2 _normal, out float _depth)
        {
            if (_a.worldRadius >= 0)
            {
                return Overlap(_a.center, _a.worldRadius, _b, out _normal, out _depth);
            }
            if (_b.worldRadius >= 0)
            {
                bool hit = Overlap(_b.center, _b.worldRadius, _a, out _normal, out _depth);
                _normal = -_normal;
                return hit;
            }
            Vector2 d = _a.center - _b.center;
            float ox = _a.extents.x + _b.extents.x - Math.Abs(d.x);
            float oy = _a.extents.y + _b.extents.y - Math.Abs(d.y);
            _normal = ox < oy ? new Vector2(Math.Sign(d.x) == 0 ? 1 : Math.Sign(d.x), 0) : new Vector2(0, Math.Sign(d.y) == 0 ? 1 : Math.Sign(d.y));
            _depth = Math.Min(ox, oy);
            return ox > 0 && oy > 0;
        }

        static bool Overlap(Vector2 _point, float _radius, Collider2D _other, out Vector2 _normal, out float _depth)
        {
            Vector2 c = _other.center;
            if (_other.worldRadius >= 0)
            {
                Vector2 d = _point - c;
                _normal = d.magnitude > 1e-5f ? d.normalized : new Vector2(0, 1);
                _depth = _radius + _other.worldRadius - d.magnitude;
                return _depth > 0;
            }
            Vector2 e = _other.extents;
            var closest = new Vector2(Mathf.Clamp(_point.x, c.x - e.x, c.x + e.x), Mathf.Clamp(_point.y, c.y - e.y, c.y + e.y));
            Vector2 away = _point - closest;
            if (away.magnitude > 1e-5f)
            {
                _normal = away.normalized;
                _depth = _radius - away.magnitude;
                return _depth > 0;
            }
            Vector2 local = _point - c;
            float px = e.x - Math.Abs(local.x), py = e.y - Math.Abs(local.y);
            _normal = px < py ? new Vector2(local.x < 0 ? -1 : 1, 0) : new Vector2(0, local.y < 0 ? -1 : 1);
            _depth = Math.Min(px, py) + _radius;
            return true;
        }
    }
}
