// Stand-in for the Unity engine's physics (Collider, BoxCollider, Rigidbody, Physics, RaycastHit,
// LayerMask), kept plain: box colliders only, bodies of mass 1 that fall and come to rest on what is
// below them, raycasts and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Collider : Component {
        public bool isTrigger;

        /// <summary>The rigidbody on this object or the nearest one above it.</summary>
        internal Rigidbody attachedRigidbody {
            get {
                for (Transform t = transform; t; t = t.parent) {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body) {
                        return body;
                    }
                }
                return null;
            }
        }
    }

    /// <summary>A box given by its center and size in its object's frame.</summary>
    public class BoxCollider : Collider {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);

        Vector3 WorldCenter => transform.position + transform.rotation * center;

        Vector3 Axis(int i) => transform.rotation * (i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward);

        float Reach(Vector3 n) => Enumerable.Range(0, 3).Sum(i => Math.Abs(Vector3.Dot(Axis(i), n)) * size[i] / 2);

        /// <summary>Separating axis test of two boxes.</summary>
        internal bool Overlaps(BoxCollider other) {
            Vector3 d = other.WorldCenter - WorldCenter;
            List<Vector3> axes = new List<Vector3>();
            for (int i = 0; i < 3; i++) {
                axes.Add(Axis(i));
                axes.Add(other.Axis(i));
                for (int j = 0; j < 3; j++) {
                    axes.Add(Vector3.Cross(Axis(i), other.Axis(j)));
                }
            }
            return axes.All(n => n.magnitude < 1e-4f || Math.Abs(Vector3.Dot(d, n)) <= Reach(n) + other.Reach(n));
        }

        /// <summary>Where a ray from outside the box enters it; direction is of length 1.</summary>
        internal bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) {
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Vector3 o = inverse * (origin - WorldCenter), d = inverse * direction;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            hit = new RaycastHit();
            for (int i = 0; i < 3; i++) {
                float half = size[i] / 2;
                if (Math.Abs(d[i]) < 1e-7f) {
                    if (Math.Abs(o[i]) > half) {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                if (Math.Min(t1, t2) > near) {
                    near = Math.Min(t1, t2);
                    hit.normal = new Vector3();
                    hit.normal[i] = d[i] > 0 ? -1 : 1;
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            if (near > far || near < 0) {
                return false;
            }
            hit.distance = near;
            hit.normal = transform.rotation * hit.normal;
            return true;
        }
    }

    /// <summary>Mass 1. A body that is not kinematic falls and comes to rest on the first solid collider below it.</summary>
    public class Rigidbody : Component {
        bool kinematic;
        public Vector3 velocity;

        public bool isKinematic {
            get => kinematic;
            set {
                kinematic = value;
                if (value) {
                    velocity = new Vector3();
                }
            }
        }

        public void AddForce(Vector3 force, ForceMode mode) {
            if (!kinematic) {
                velocity += force;
            }
        }
    }

    public struct RaycastHit {
        public float distance;
        public Vector3 normal;
    }

    public static class LayerMask {
        /// <summary>The layers' names by number, as the project's settings give them.</summary>
        public static readonly List<string> layers = new List<string> { "Default" };

        public static int NameToLayer(string layerName) => layers.IndexOf(layerName);

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | 1 << l);
    }

    public static class Physics {
        const float Gravity = -9.81f;
        // How far a resting body may sink into the ground and still be set back on top of it.
        const float StepUp = 0.5f;
        internal static HashSet<(BoxCollider, BoxCollider)> touching = new HashSet<(BoxCollider, BoxCollider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out RaycastHit hit, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask) =>
            Cast(origin, direction, maxDistance, c => (layerMask >> c.gameObject.layer & 1) != 0, out hit);

        static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, Func<BoxCollider, bool> which, out RaycastHit hit) {
            hit = new RaycastHit { distance = float.PositiveInfinity };
            foreach (BoxCollider box in Engine.All<BoxCollider>().Where(which)) {
                if (box.Raycast(origin, direction.normalized, out RaycastHit boxHit) && boxHit.distance < hit.distance) {
                    hit = boxHit;
                }
            }
            return hit.distance <= maxDistance;
        }

        /// <summary>Moves the bodies, then sends OnTriggerEnter to both sides of each new touch.</summary>
        internal static void Step() {
            float dt = Time.deltaTime;
            BoxCollider[] boxes = Engine.All<BoxCollider>().ToArray();
            Rigidbody[] owners = boxes.Select(b => b.attachedRigidbody).ToArray();
            foreach (Rigidbody body in Engine.All<Rigidbody>().Where(b => !b.isKinematic).ToArray()) {
                body.velocity.y += Gravity * dt;
                Vector3 position = body.transform.position, next = position + body.velocity * dt;
                Vector3 from = new Vector3(next.x, position.y + StepUp, next.z);
                if (body.velocity.y <= 0 && Cast(from, Vector3.down, from.y - next.y,
                        c => !c.isTrigger && c.attachedRigidbody != body, out RaycastHit ground)) {
                    next = from + Vector3.down * ground.distance;
                    body.velocity = new Vector3();
                }
                body.transform.position = next;
            }
            HashSet<(BoxCollider, BoxCollider)> now = new HashSet<(BoxCollider, BoxCollider)>();
            for (int i = 0; i < boxes.Length; i++) {
                for (int j = i + 1; j < boxes.Length; j++) {
                    if ((boxes[i].isTrigger || boxes[j].isTrigger) && (owners[i] || owners[j]) && boxes[i].Overlaps(boxes[j])) {
                        now.Add((boxes[i], boxes[j]));
                        if (!touching.Contains((boxes[i], boxes[j]))) {
                            Engine.Send(boxes[i].gameObject, "OnTriggerEnter", boxes[j]);
                            Engine.Send(boxes[j].gameObject, "OnTriggerEnter", boxes[i]);
                        }
                    }
                }
            }
            touching = now;
        }
    }
}
