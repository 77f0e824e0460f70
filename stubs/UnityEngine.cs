// Stand-in for the Unity engine (UnityEngine, TMPro): a plain scene of GameObjects and
// components, enough for the plug-in's code to run; nothing is rendered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>False when null.</summary>
        public static implicit operator bool(Object o) => o is not null;

        /// <summary>Copies a GameObject with its children and components; engine objects outside
        /// the copy stay shared, the game's serializable data is copied.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var copy = Shell(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var (from, to) in map.ToList())
                if (from is Component c && c is not Transform)
                    for (var t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                        foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            f.SetValue(to, Copy(f.GetValue(c), map));
            copy.transform.parent = parent;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            if (copy.activeInHierarchy) MonoBehaviour.Wake(copy);
            return copy;
        }

        private static GameObject Shell(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.m_active = source.m_active;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.forward = source.transform.forward;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.m_components.Where(c => c is not Transform))
                map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType()));
            foreach (Transform child in source.transform)
                Shell(child.gameObject, map).transform.parent = copy.transform;
            return copy;
        }

        private static object Copy(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType) return value;
            if (map.TryGetValue(value, out var mapped)) return mapped;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Copy(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Copy(item, map));
                return copy;
            }
            if (value is Object || !type.IsSerializable || type.Assembly != typeof(Object).Assembly) return value;
            var data = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = data;
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                f.SetValue(data, Copy(f.GetValue(value), map));
            return data;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        internal bool m_active = true;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            Add(new Transform());
        }

        public Transform transform => (Transform)m_components[0];
        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_active = value;
            if (!was && activeInHierarchy) MonoBehaviour.Wake(this);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Add(new T());
            if (activeInHierarchy) MonoBehaviour.Wake(this);
            return component;
        }

        internal T Add<T>(T component) where T : Component
        {
            component.m_gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Hierarchy(includeInactive).SelectMany(g => g.m_components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T found) return found;
            return default;
        }

        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !m_active) yield break;
            yield return this;
            foreach (Transform child in transform)
                foreach (var g in child.gameObject.Hierarchy(includeInactive)) yield return g;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;
        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject.name; set => m_gameObject.name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T GetComponentInParent<T>() => m_gameObject.GetComponentInParent<T>();
    }

    public class MonoBehaviour : Component
    {
        private bool m_awoken;

        /// <summary>Runs Awake, then Start, on each component of the active hierarchy not yet woken.</summary>
        internal static void Wake(GameObject root)
        {
            var waking = root.GetComponentsInChildren<MonoBehaviour>().Where(b => !b.m_awoken).ToList();
            waking.ForEach(b => b.m_awoken = true);
            waking.ForEach(b => b.Call("Awake"));
            // Unity defers Start until just before a behaviour's first Update. This stub calls
            // Start straight after Awake, inside Instantiate, AddComponent or SetActive.
            waking.ForEach(b => b.Call("Start"));
        }

        private void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
    }

    public sealed class Transform : Component, IEnumerable
    {
        private Transform m_parent;
        private readonly List<Transform> m_children = new();
        public Vector3 localPosition;
        public Quaternion rotation = Quaternion.identity;
        /// <summary>
        /// In Unity, forward is derived from rotation, so setting one changes the other. Here
        /// forward and rotation are separate fields.
        /// </summary>
        public Vector3 forward = Vector3.forward;

        public Vector3 position
        {
            // World position is the parent's position plus the local offset. The parent's rotation
            // and scale, which Unity applies, are ignored.
            get => m_parent ? m_parent.position + localPosition : localPosition;
            set => localPosition = m_parent ? value - m_parent.position : value;
        }

        public Transform parent
        {
            get => m_parent;
            // Unity's parent setter keeps the world position. This one keeps localPosition, so the
            // world position moves with the new parent.
            set
            {
                m_parent?.m_children.Remove(this);
                m_parent = value;
                value?.m_children.Add(this);
            }
        }

        public Transform root => m_parent ? m_parent.root : this;

        public bool IsChildOf(Transform other)
        {
            for (var t = this; t; t = t.m_parent)
                if (t == other) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }

    /// <summary>An axis-aligned box around the transform's position.</summary>
    public class Collider : Component
    {
        internal static readonly List<Collider> s_all = new();
        public Vector3 size = Vector3.one;

        public Collider() => s_all.Add(this);

        internal float Distance(Vector3 origin, Vector3 direction)
        {
            Vector3 low = transform.position - size * 0.5f, high = low + size;
            float near = 0f, far = float.PositiveInfinity;
            Slab(origin.x, direction.x, low.x, high.x);
            Slab(origin.y, direction.y, low.y, high.y);
            Slab(origin.z, direction.z, low.z, high.z);
            // A ray that starts inside the box returns 0 and counts as a hit, whereas Unity's
            // raycasts ignore colliders that contain the origin. The direction is not normalized,
            // so the distance is in multiples of its length.
            return near <= far ? near : float.PositiveInfinity;

            void Slab(float o, float d, float lo, float hi)
            {
                float a = (lo - o) / d, b = (hi - o) / d;
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask);
            hit = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        /// <summary>Every active collider on the mask's layers that the ray meets, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Collider.s_all.Where(c => c.gameObject.activeInHierarchy && (layerMask & 1 << c.gameObject.layer) != 0)
                .Select(c => new RaycastHit { collider = c, distance = c.Distance(origin, direction) })
                .Where(h => h.distance <= maxDistance).OrderBy(h => h.distance).ToArray();
    }

    public record struct Vector2(float x, float y);

    /// <summary>
    /// The == operator here compares each component exactly, while Unity's Vector3 == treats nearly
    /// equal vectors as equal.
    /// </summary>
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
    }

    public record struct Quaternion(float x, float y, float z, float w)
    {
        public static Quaternion identity => new(0f, 0f, 0f, 1f);
    }

    public record struct Color(float r, float g, float b, float a = 1f)
    {
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f, c.a * f);
    }

    public record struct Rect(float x, float y, float width, float height);

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
    }

    public static class Time
    {
        /// <summary>Seconds of game time; the host sets it.</summary>
        public static float time;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector2[] uv;
        public Vector3[] normals;
        public int[] triangles;
        public void SetVertices(List<Vector3> values) => vertices = values.ToArray();
        public void SetUVs(int channel, List<Vector2> values) => uv = values.ToArray();
        public void SetNormals(List<Vector3> values) => normals = values.ToArray();
        public void SetTriangles(List<int> values, int submesh) => triangles = values.ToArray();
        /// <summary>
        /// Both bodies are empty, unlike Unity, so mesh bounds and tangents are never computed.
        /// </summary>
        public void RecalculateBounds() { }
        public void RecalculateTangents() { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;
    }

    public class Material : Object
    {
        public Color color = new(1f, 1f, 1f);
        public Texture2D mainTexture;

        public Material(Material source = null)
        {
            if (!source) return;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }
    }

    public class Texture2D(int width, int height) : Object
    {
        public int width = width;
        public int height = height;
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        /// <summary>
        /// The rect and pivot are ignored; Unity uses them to cut and anchor the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
