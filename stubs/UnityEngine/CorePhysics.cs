// Stand-in for Unity's physics and renderer components: Collider, BoxCollider, Rigidbody, ForceMode,
// Collision, Renderer, MeshRenderer, TrailRenderer. Overlap tests and integration run in EngineHost.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.m_Parent)
                {
                    var rb = t.m_GameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;

        /// World axis-aligned box around the collider's local box (center/size), through the full transform.
        internal void WorldBounds(out Vector3 min, out Vector3 max)
        {
            var t = transform;
            Vector3 c = LocalCenter, h = LocalSize * 0.5f;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(new Vector3(c.x + ((i & 1) == 0 ? -h.x : h.x), c.y + ((i & 2) == 0 ? -h.y : h.y), c.z + ((i & 4) == 0 ? -h.z : h.z)));
                min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float maxAngularVelocity = 7f;

        /// <summary>
        /// The torque is divided by mass and added to angularVelocity at once; Unity scales it by
        /// the inertia tensor and applies it at the next physics step.
        /// </summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
            => angularVelocity += Scaled(transform.rotation * torque, mode);

        Vector3 Scaled(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
                default: return v;
            }
        }

        internal void Integrate(float dt)
        {
            if (isKinematic) return;
            // Gravity is fixed at -9.81 on y, and angular velocity never decays; Unity uses the
            // configurable Physics.gravity and a default angular drag of 0.05.
            if (useGravity) velocity += new Vector3(0f, -9.81f, 0f) * dt;
            if (angularVelocity.magnitude > maxAngularVelocity) angularVelocity = angularVelocity.normalized * maxAngularVelocity;
            var t = transform;
            t.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0f) t.rotation = Quaternion.AngleAxis(w * dt * 57.29578f, angularVelocity / w) * t.rotation;
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material[] m_Materials = new Material[0];
        [NonSerialized] bool[] m_Owned = new bool[0];
        [NonSerialized] internal bool m_WasVisible;

        /// <summary>
        /// This is true when the renderer is enabled and active, with no camera test; Unity's
        /// isVisible asks whether any camera sees it.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { Ensure(1); m_Materials[0] = value; m_Owned[0] = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = (Material[])value.Clone(); m_Owned = new bool[value.Length]; }
        }
        public Material material
        {
            get { if (m_Materials.Length == 0) return null; Own(0); return m_Materials[0]; }
            set { Ensure(1); m_Materials[0] = value; m_Owned[0] = true; }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); m_Owned = new bool[value.Length]; for (int i = 0; i < m_Owned.Length; i++) m_Owned[i] = true; }
        }

        void Ensure(int n)
        {
            if (m_Materials.Length < n) Array.Resize(ref m_Materials, n);
            if (m_Owned == null || m_Owned.Length != m_Materials.Length) Array.Resize(ref m_Owned, m_Materials.Length);
        }
        // First access through material/materials makes this renderer's own copy, as the engine does.
        void Own(int i)
        {
            Ensure(m_Materials.Length);
            if (m_Owned[i] || m_Materials[i] == null) return;
            var src = m_Materials[i];
            m_Materials[i] = new Material(src) { name = src.name + " (Instance)" };
            m_Owned[i] = true;
        }
    }

    public class MeshRenderer : Renderer { }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// The body is empty, so nothing is cleared; Unity removes all points of the trail.
        /// </summary>
        public void Clear() { }
    }
}
