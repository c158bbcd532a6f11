// Stand-in for the Unity engine (UnityEngine): colliders, raycasts, triggers, rigidbodies and joints.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public abstract Bounds bounds { get; }
        public abstract bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance);

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null)
                    {
                        return r;
                    }
                }
                return null;
            }
        }
    }

    // An oriented box through the transform (lossy scale included).
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Transform t = transform;
                var b = new Bounds(t.TransformPoint(center - size * 0.5f), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) != 0 ? 0.5f : -0.5f, (i & 2) != 0 ? 0.5f : -0.5f, (i & 4) != 0 ? 0.5f : -0.5f);
                    b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size, corner)));
                }
                return b;
            }
        }

        // Slab test in local space; the local ray parameter equals the world distance.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Transform tr = transform;
            Vector3 o = tr.InverseTransformPoint(ray.origin);
            Vector3 d = tr.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 min = center - size * 0.5f, max = center + size * 0.5f;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < min[i] || o[i] > max[i])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > near)
                {
                    near = t1;
                    axis = i;
                }
                far = Mathf.Min(far, t2);
            }
            if (axis < 0 || near > far || near < 0f || near > maxDistance)
            {
                return false;
            }
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            hitInfo = new RaycastHit { point = ray.GetPoint(near), normal = (tr.rotation * n).normalized, distance = near, collider = this };
            return true;
        }
    }

    public static class Physics
    {
        internal static Dictionary<long, KeyValuePair<Collider, Collider>> contacts = new Dictionary<long, KeyValuePair<Collider, Collider>>();

        /// <summary>
        /// The default mask of -1 also hits colliders on layer 2; Unity's default,
        /// Physics.DefaultRaycastLayers, leaves out its Ignore Raycast layer.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (Collider c in Live())
            {
                if (((1 << c.gameObject.layer) & layerMask) != 0 && c.Raycast(ray, out RaycastHit h, maxDistance) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        // One physics step: integrate free rigidbodies, then trigger Enter/Stay/Exit from overlapping bounds.
        internal static void Simulate()
        {
            foreach (Rigidbody r in Host.Components<Rigidbody>())
            {
                r.Integrate(Time.fixedDeltaTime);
            }
            List<Collider> live = Live();
            var bounds = live.ConvertAll(c => c.bounds);
            var current = new Dictionary<long, KeyValuePair<Collider, Collider>>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Overlap is judged on world-aligned bounds and needs no rigidbody on either
                    // side, while Unity tests the real shapes and sends trigger messages only when
                    // the pair has a rigidbody; pairs with no trigger get no message at all, so
                    // OnCollision messages never arrive here.
                    if ((a.isTrigger || b.isTrigger) && bounds[i].Intersects(bounds[j]))
                    {
                        current[Key(a, b)] = new KeyValuePair<Collider, Collider>(a, b);
                    }
                }
            }
            Dictionary<long, KeyValuePair<Collider, Collider>> previous = contacts;
            contacts = current;
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in current)
            {
                Send(p.Value, previous.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter");
            }
            foreach (KeyValuePair<long, KeyValuePair<Collider, Collider>> p in previous)
            {
                if (!current.ContainsKey(p.Key))
                {
                    Send(p.Value, "OnTriggerExit");
                }
            }
        }

        private static long Key(Collider a, Collider b)
        {
            return ((long)Math.Min(a.id, b.id) << 32) | (uint)Math.Max(a.id, b.id);
        }

        private static void Send(KeyValuePair<Collider, Collider> pair, string message)
        {
            Deliver(pair.Key.gameObject, message, pair.Value);
            Deliver(pair.Value.gameObject, message, pair.Key);
        }

        // Trigger messages reach disabled behaviours too.
        private static void Deliver(GameObject go, string message, Collider other)
        {
            if (!Object.Alive(go))
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken && Object.Alive(b))
                {
                    Host.Call(b, message, other);
                }
            }
        }

        private static List<Collider> Live()
        {
            return Host.Components<Collider>().FindAll(c => c.enabled && Object.Alive(c));
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public float drag;

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        // Unit mass.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
            {
                return;
            }
            bool instant = mode == ForceMode.Impulse || mode == ForceMode.VelocityChange;
            velocity += instant ? force : force * Time.fixedDeltaTime;
        }

        /// <summary>
        /// Only velocity and drag move the body: useGravity is never read, so nothing falls unless
        /// a force is added, and nothing is stopped by colliders, unlike Unity, which applies
        /// gravity and resolves contacts each step.
        /// </summary>
        internal void Integrate(float dt)
        {
            if (!isKinematic && Object.Alive(this))
            {
                transform.position += velocity * dt;
                velocity *= Mathf.Clamp01(1f - drag * dt);
            }
        }
    }

    public struct JointLimits
    {
        public float min, max;
    }

    /// <summary>
    /// Holds settings only, and nothing reads them, so the body is neither held to connectedBody
    /// nor kept within limits as Unity's hinge would do.
    /// </summary>
    public class HingeJoint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor;
        public Vector3 axis = Vector3.right;
        public JointLimits limits;
        public bool useLimits;
    }

    public class Collision
    {
        public Collider collider;
        public Rigidbody rigidbody;

        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }
}
