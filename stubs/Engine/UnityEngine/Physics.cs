// Stand-in for UnityEngine's physics: plain rigid bodies moved by their velocity and slowed by drag;
// bodies with sphere colliders bounce off each other and off box colliders without a body (kept
// axis-aligned), and a trigger sphere without a body on the "Hole" layer stands for a hole in the floor
// that a body falls through; ray and sphere casts and OverlapSphere find sphere and box colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum PhysicMaterialCombine { Average, Minimum, Multiply, Maximum }
    [Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotation = 112, FreezePosition = 14, FreezeAll = 126 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class PhysicMaterial : Object
    {
        public float dynamicFriction, staticFriction, bounciness;
        public PhysicMaterialCombine frictionCombine, bounceCombine;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        float massValue = 1;
        /// <summary>Kept above zero, so that an impulse never gives an endless velocity.</summary>
        public float mass { get => massValue; set => massValue = Math.Max(value, 1e-7f); }
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float maxAngularVelocity { get; set; } = 7;
        public float sleepThreshold { get; set; } = 0.005f;
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public float maxDepenetrationVelocity { get; set; } = 10;
        /// <summary>
        /// Always reports no hit and leaves hit at its default, unlike Unity, which sweeps the
        /// body's colliders along the direction.
        /// </summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity) { hit = default; return false; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            var arm = position - transform.position;
            AddTorque(Vector3.Cross(arm, force), mode);
        }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            // Every mode divides by mass, not by an inertia tensor, unlike Unity, where
            // Acceleration and VelocityChange ignore mass.
            angularVelocity += mode == ForceMode.Impulse || mode == ForceMode.VelocityChange ? torque / mass : torque * Time.fixedDeltaTime / mass;
        }
        public void WakeUp() { }

        const float RollingResistance = 10;

        internal void Step(float dt)
        {
            if (isKinematic || !gameObject.activeInHierarchy) return;
            var v = velocity;
            // Gravity is added only while the body already moves vertically, so a body with v.y of
            // zero stays level, unlike Unity, which pulls on every body that uses gravity.
            if (useGravity && (constraints & RigidbodyConstraints.FreezePositionY) == 0 && v.y != 0) v.y += Physics.gravity.y * dt;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            transform.position += v * dt;
            // Drag and the cloth's rolling resistance slow a body down, so that a shot ends in a few seconds.
            var slow = Math.Max(drag, 1.5f);
            v *= Math.Max(0, 1 - slow * dt);
            var speed = v.magnitude;
            // Here is an example with dt 0.02 and drag 1.5. A speed of 3 becomes 3 × 0.97 = 2.91,
            // then 2.91 − 0.2 = 2.71, and any speed of 0.2 or less becomes zero. Unity has no such
            // term.
            v = speed > RollingResistance * dt ? v * (1 - RollingResistance * dt / speed) : Vector3.zero;
            velocity = v;
            var w = angularVelocity * Math.Max(0, 1 - Math.Max(angularDrag, 0.5f) * dt);
            angularVelocity = w.magnitude < 0.05f ? Vector3.zero : w;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        public PhysicMaterial sharedMaterial { get => material; set => material = value; }
        /// <summary>
        /// Looks only on this collider's own object, unlike Unity, which also finds a Rigidbody on
        /// a parent.
        /// </summary>
        public Rigidbody attachedRigidbody => GetComponent<Rigidbody>();
        /// <summary>
        /// Always a unit cube at the object's position, whatever the collider's shape, size or
        /// scale, unlike Unity, whose bounds enclose the collider.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }
    public class SphereCollider : Collider { public float radius { get; set; } = 0.5f; public Vector3 center { get; set; } }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }
    public class MeshCollider : Collider { public Mesh sharedMesh { get; set; } public bool convex { get; set; } }
    public class CapsuleCollider : Collider { public float radius { get; set; } = 0.5f; public float height { get; set; } = 2; }

    public class Collision
    {
        public GameObject gameObject { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody { get; set; }
        public Transform transform => gameObject?.transform;
        public Vector3 relativeVelocity { get; set; }
        public Vector3 impulse { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// An unknown name is added as a new layer and its index returned, unlike Unity, which
        /// returns -1.
        /// </summary>
        public static int NameToLayer(string name) { var i = names.IndexOf(name); if (i < 0) { names.Add(name); i = names.Count - 1; } return i; }
        public static int GetMask(params string[] layers) => layers.Aggregate(0, (m, n) => m | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }

        /// <summary>Moves every body by its velocity over <paramref name="step"/> seconds, in parts (at most a hundred)
        /// that take none further than a unit, so that a fast ball meets the balls and cushions in its way.</summary>
        public static void Simulate(float step)
        {
            var bodies = Engine.FindAll<Rigidbody>(false).ToList();
            var spheres = bodies.Where(b => !b.isKinematic).Select(b => (body: b, collider: b.GetComponent<SphereCollider>()))
                .Where(s => s.collider != null && s.collider.enabled && !s.collider.isTrigger).ToList();
            var boxes = Engine.FindAll<BoxCollider>(false).Where(c => c.enabled && !c.isTrigger && c.attachedRigidbody == null).ToList();
            var holes = Engine.FindAll<SphereCollider>(false).Where(c => c.enabled && c.isTrigger && c.attachedRigidbody == null && c.gameObject.layer == LayerMask.NameToLayer("Hole")).ToList();
            var parts = Math.Clamp((int)Math.Ceiling(bodies.Select(b => b.velocity.magnitude * step).DefaultIfEmpty().Max()), 1, 100);
            for (var i = 0; i < parts; i++) Move(bodies, spheres, boxes, holes, step / parts);
        }

        static void Move(List<Rigidbody> bodies, List<(Rigidbody body, SphereCollider collider)> spheres, List<BoxCollider> boxes, List<SphereCollider> holes, float step)
        {
            foreach (var rb in bodies) rb.Step(step);
            for (var i = 0; i < spheres.Count; i++)
                for (var j = i + 1; j < spheres.Count; j++) Bounce(spheres[i].body, spheres[i].collider, spheres[j].body, spheres[j].collider);
            foreach (var (body, collider) in spheres)
                foreach (var box in boxes) Bounce(body, collider, box);
            var down = gravity.normalized;
            foreach (var hole in holes)
                foreach (var (body, collider) in spheres)
                {
                    var centre = hole.transform.position;
                    if (Vector3.ProjectOnPlane(body.position - centre, down).magnitude >= Radius(hole)) continue;
                    body.position = Vector3.ProjectOnPlane(body.position, down) + Vector3.Project(centre, down) + down * Radius(collider);
                    body.velocity = Vector3.zero;
                }
        }

        /// <summary>
        /// Scales by the x axis alone, unlike Unity, which uses the largest of the three absolute
        /// scales.
        /// </summary>
        static float Radius(SphereCollider c) => c.radius * Math.Abs(c.transform.lossyScale.x);

        /// <summary>Two touching spheres that move towards each other part as an impulse along the line of their centres gives.</summary>
        static void Bounce(Rigidbody a, SphereCollider ca, Rigidbody b, SphereCollider cb)
        {
            var apart = b.position - a.position;
            var reach = Radius(ca) + Radius(cb);
            if (apart.sqrMagnitude >= reach * reach || apart.sqrMagnitude < 1e-12f) return;
            var normal = apart.normalized;
            var relative = a.velocity - b.velocity;
            var closing = Vector3.Dot(relative, normal);
            if (closing <= 0) return;
            var bounciness = ((ca.material?.bounciness ?? 1) + (cb.material?.bounciness ?? 1)) / 2;
            var impulse = (1 + bounciness) * closing / (1 / a.mass + 1 / b.mass);
            a.velocity -= normal * (impulse / a.mass);
            b.velocity += normal * (impulse / b.mass);
            var overlap = reach - apart.magnitude;
            a.position -= normal * (overlap * b.mass / (a.mass + b.mass));
            b.position += normal * (overlap * a.mass / (a.mass + b.mass));
            a.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = b.gameObject, collider = cb, rigidbody = b, relativeVelocity = relative });
            b.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = a.gameObject, collider = ca, rigidbody = a, relativeVelocity = -relative });
        }

        /// <summary>A sphere that touches a fixed box and moves into it bounces off the box's nearest point, as off a sphere.</summary>
        static void Bounce(Rigidbody a, SphereCollider ca, BoxCollider box)
        {
            var apart = a.position - Nearest(box, a.position);
            var r = Radius(ca);
            if (apart.sqrMagnitude >= r * r || apart.sqrMagnitude < 1e-12f) return;
            var normal = apart.normalized;
            var relative = a.velocity;
            var closing = -Vector3.Dot(relative, normal);
            if (closing <= 0) return;
            var bounciness = ((ca.material?.bounciness ?? 1) + (box.material?.bounciness ?? 1)) / 2;
            a.velocity += normal * ((1 + bounciness) * closing);
            a.position += normal * (r - apart.magnitude);
            a.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = box.gameObject, collider = box, relativeVelocity = relative });
        }

        static (Vector3 min, Vector3 max) Corners(BoxCollider c)
        {
            var centre = c.transform.TransformPoint(c.center);
            // Rotation is ignored, so a turned box acts as an axis-aligned one, unlike Unity.
            var half = Vector3.Scale(c.size, c.transform.lossyScale) / 2;
            return (centre - half, centre + half);
        }

        static Vector3 Nearest(BoxCollider c, Vector3 p) { var (min, max) = Corners(c); return Vector3.Min(Vector3.Max(p, min), max); }

        public static void SyncTransforms() { }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -5) => Raycast(origin, direction, out _, maxDistance, layerMask);
        /// <summary>
        /// The QueryTriggerInteraction argument is ignored, so trigger colliders are hit even when
        /// Ignore is asked for, unlike Unity.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -5, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCast(origin, 0, direction, out hit, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -5) => SphereCast(ray.origin, 0, ray.direction, out hit, maxDistance, layerMask);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -5, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hit = SphereCastAll(origin, radius, direction, maxDistance, layerMask).OrderBy(h => h.distance).FirstOrDefault();
            return hit.collider != null;
        }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = -5) => SphereCast(ray.origin, radius, ray.direction, out hit, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = -5) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = -5) => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask);
        /// <summary>Sweeps a sphere along a ray against the sphere and box colliders of the mask's layers (those it starts in are passed by).</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -5)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            var onMask = OnMask(layerMask);
            // Only sphere and box colliders are tested here and in OverlapSphere, so capsule and
            // mesh colliders are never found, unlike Unity.
            foreach (var c in onMask.OfType<SphereCollider>())
            {
                var center = c.transform.TransformPoint(c.center);
                var r = Radius(c);
                var oc = origin - center;
                var b = Vector3.Dot(oc, d);
                var inside = oc.sqrMagnitude - (r + radius) * (r + radius);
                var disc = b * b - inside;
                if (inside <= 0 || disc < 0) continue;
                var t = -b - (float)Math.Sqrt(disc);
                if (t < 0 || t > maxDistance) continue;
                var normal = (origin + d * t - center).normalized;
                hits.Add(new RaycastHit { distance = t, point = center + normal * r, normal = normal, collider = c });
            }
            // A box grown by the radius: the sweep enters it where it has crossed the last of the three slabs.
            foreach (var c in onMask.OfType<BoxCollider>())
            {
                var (min, max) = Corners(c);
                float enter = float.NegativeInfinity, leave = float.PositiveInfinity;
                var normal = Vector3.zero;
                for (var axis = 0; axis < 3; axis++)
                {
                    float o = origin[axis], dir = d[axis], lo = min[axis] - radius, hi = max[axis] + radius;
                    if (Math.Abs(dir) < 1e-9f) { if (o < lo || o > hi) leave = -1; continue; }
                    float t0 = (lo - o) / dir, t1 = (hi - o) / dir;
                    if (t0 > t1) (t0, t1) = (t1, t0);
                    if (t0 > enter) { enter = t0; normal = Vector3.zero; normal[axis] = -Math.Sign(dir); }
                    leave = Math.Min(leave, t1);
                }
                if (enter > leave || enter < 0 || enter > maxDistance) continue;
                hits.Add(new RaycastHit { distance = enter, point = origin + d * enter - normal * radius, normal = normal, collider = c });
            }
            return hits.ToArray();
        }
        /// <summary>The sphere and box colliders of the mask's layers that the sphere touches.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            OnMask(layerMask).Where(c => c switch
            {
                SphereCollider s => (c.transform.TransformPoint(s.center) - position).magnitude < Radius(s) + radius,
                BoxCollider b => (Nearest(b, position) - position).magnitude < radius,
                _ => false,
            }).ToArray();

        static List<Collider> OnMask(int layerMask) => Engine.FindAll<Collider>(false).Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0).ToList();
    }
}
