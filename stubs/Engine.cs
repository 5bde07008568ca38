// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, TMPro): only the members that the
// plug-in and its host call. Nothing is rendered and no physics or input is simulated; the host
// sets what the engine would set (Time.deltaTime, a body's velocity) and calls what the engine
// would call (Start, Update, FixedUpdate). The matrix and quaternion maths is System.Numerics'.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Numerics = System.Numerics;

namespace UnityEngine
{
    /// <summary>Anything the engine owns.</summary>
    public class Object
    {
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>
        /// Only a null reference gives false here; in Unity a destroyed object also converts to
        /// false.
        /// </summary>
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null);

        /// <summary>
        /// A copy of the object with its children and components, appended as the parent's last
        /// child; Awake runs on the copy when it is active in the hierarchy.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            var copy = original.Copy();
            // instantiateInWorldSpace is ignored and the local values are always kept; Unity,
            // given true, keeps the world pose instead.
            copy.transform.SetParent(parent, false);
            if (copy.activeInHierarchy)
                foreach (var b in copy.GetComponentsInChildren<MonoBehaviour>()) b.Call("Awake");
            return copy;
        }

        // There is no end of frame here, so both take effect at once.
        public static void Destroy(Object o) => DestroyImmediate(o);

        public static void DestroyImmediate(Object o)
        {
            // A GameObject is only detached from its parent and stays usable, with nothing called
            // on it; Unity destroys it and its components.
            if (o is GameObject go) go.transform.SetParent(null, false);
            else if (o is Component c) c.gameObject.components.Remove(c);
        }

        // There are no scenes to unload.
        public static void DontDestroyOnLoad(Object target) { }
    }

    /// <summary>An object in the hierarchy; its first component is its Transform.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        public int layer;

        GameObject() { }

        /// <summary>A RectTransform is its transform when one is asked for.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (var t in components)
                if (t != typeof(RectTransform)) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; Unity also calls OnEnable or OnDisable when the activity changes,
        /// and Awake on first activation.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach((Component)Activator.CreateInstance(type, true));
            // Only Awake is called; Unity also calls OnEnable on an enabled behaviour.
            if (activeInHierarchy && c is MonoBehaviour b) b.Call("Awake");
            return c;
        }

        Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components)
                if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>The object first, then its children depth-first in sibling order.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            foreach (var c in components)
                if (c is T t) found.Add(t);
            foreach (Transform child in transform)
                if (includeInactive || child.gameObject.activeSelf) child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>Calls the method on this object's MonoBehaviours, as the engine calls Start.</summary>
        public void SendMessage(string methodName)
        {
            // A script without the method is skipped silently; Unity logs an error by default when
            // no script receives the message.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b) b.Call(methodName);
        }

        /// <summary>Calls the method on the MonoBehaviours of this object and all below it.</summary>
        public void BroadcastMessage(string methodName)
        {
            foreach (var b in GetComponentsInChildren<MonoBehaviour>()) b.Call(methodName);
        }

        internal GameObject Copy()
        {
            var copy = new GameObject { name = name, layer = layer, active = active };
            foreach (var c in components) copy.Attach(c.Clone());
            foreach (Transform child in transform) child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        // The fields are copied; the copy's object is set when it is attached.
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Calls the message method, private too, if the script has one.</summary>
        internal void Call(string methodName)
        {
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                m.Invoke(this, null);
                return;
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            parentTransform.children.Remove(this);
            parentTransform.children.Insert(Math.Min(index, parentTransform.children.Count), this);
        }

        /// <summary>Appended as the parent's last child; the local values are kept.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored; Unity, given true, recomputes the local values so the
            // world pose is kept.
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        /// <summary>A direct child by name.</summary>
        public Transform Find(string n) => children.Find(c => c.name == n);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Matrix4x4 localToWorldMatrix =>
            (parentTransform == null ? Matrix4x4.identity : parentTransform.localToWorldMatrix)
            * Matrix4x4.TRS(localPosition, localRotation, localScale);

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => localToWorldMatrix.GetColumn(3);
            set => localPosition = parentTransform == null ? value : parentTransform.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        internal override Component Clone()
        {
            var copy = (Transform)base.Clone();
            copy.children = new List<Transform>();
            copy.parentTransform = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
    }

    public static class Time
    {
        // Set by the host each frame.
        public static float deltaTime;
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));

        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";

        internal Numerics.Vector3 N => new Numerics.Vector3(x, y, z);
        internal static Vector3 From(Numerics.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Vector4
    {
        public float x, y, z, w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static implicit operator Vector3(Vector4 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct Quaternion
    {
        Numerics.Quaternion q;

        Quaternion(Numerics.Quaternion q) { this.q = q; }

        public static Quaternion identity => new Quaternion(Numerics.Quaternion.Identity);

        /// <summary>The rotation that turns z to forward and y as near to upwards as it can.</summary>
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            var f = Numerics.Vector3.Normalize(forward.N);
            var r = Numerics.Vector3.Normalize(Numerics.Vector3.Cross(upwards.N, f));
            var u = Numerics.Vector3.Cross(f, r);
            // System.Numerics keeps the images of x, y and z in the rows.
            return new Quaternion(Numerics.Quaternion.CreateFromRotationMatrix(new Numerics.Matrix4x4(
                r.X, r.Y, r.Z, 0f, u.X, u.Y, u.Z, 0f, f.X, f.Y, f.Z, 0f, 0f, 0f, 0f, 1f)));
        }

        internal Numerics.Quaternion N => q;
    }

    /// <summary>
    /// Column vectors, as the engine has them; System.Numerics keeps the transpose (row vectors),
    /// so a product is taken in the other order.
    /// </summary>
    public struct Matrix4x4
    {
        Numerics.Matrix4x4 m;

        Matrix4x4(Numerics.Matrix4x4 m) { this.m = m; }

        public static Matrix4x4 identity => new Matrix4x4(Numerics.Matrix4x4.Identity);

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) => new Matrix4x4(
            Numerics.Matrix4x4.CreateScale(s.N) * Numerics.Matrix4x4.CreateFromQuaternion(q.N) * Numerics.Matrix4x4.CreateTranslation(pos.N));

        public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs) => new Matrix4x4(rhs.m * lhs.m);

        public Matrix4x4 inverse => new Matrix4x4(Numerics.Matrix4x4.Invert(m, out var inv) ? inv : default);

        public Vector4 GetColumn(int index)
        {
            switch (index)
            {
                case 0: return new Vector4(m.M11, m.M12, m.M13, m.M14);
                case 1: return new Vector4(m.M21, m.M22, m.M23, m.M24);
                case 2: return new Vector4(m.M31, m.M32, m.M33, m.M34);
                // Any index other than 0 to 2 returns the last column; Unity throws for an index
                // outside 0 to 3.
                default: return new Vector4(m.M41, m.M42, m.M43, m.M44);
            }
        }

        public Vector3 MultiplyPoint3x4(Vector3 point) => Vector3.From(Numerics.Vector3.Transform(point.N, m));
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }

    public class Material : Object { }

    public class PhysicMaterial : Object { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
    }

    public class MeshRenderer : Renderer { }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
    }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 velocity;
        public Vector3 angularVelocity;

        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
    }

    public class Collider : Component
    {
        public PhysicMaterial sharedMaterial;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    /// <summary>What a ray struck; the host fills it in.</summary>
    public struct RaycastHit
    {
        public Collider collider;
        public Rigidbody rigidbody;
    }
}

namespace UnityEngine.UI
{
    public struct Navigation
    {
        public enum Mode { Automatic = 3, Explicit = 4 }

        public Mode mode;
        public Selectable selectOnUp;
        public Selectable selectOnDown;
        public Selectable selectOnLeft;
        public Selectable selectOnRight;
    }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation = new Navigation { mode = Navigation.Mode.Automatic };
    }

    public class Toggle : Selectable
    {
        /// <summary>
        /// A plain field: setting it invokes no onValueChanged, unlike Unity's isOn property.
        /// </summary>
        public bool isOn;
    }

    public class Button : Selectable { }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public bool enableWordWrapping = true;

        public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;

        /// <summary>
        /// A plain measure, as no text is laid out: half the font size for each character, and
        /// one line of the font size high.
        /// </summary>
        public UnityEngine.Vector2 GetPreferredValues(string text) => new UnityEngine.Vector2(text.Length * fontSize * 0.5f, fontSize);
    }
}
