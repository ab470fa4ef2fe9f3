// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI and TMPro). It is not Unity: no
// rendering, physics or rotation. It keeps what src/ and the game's stand-in call, run the way
// Unity runs them: GameObjects with components, Awake on activation (AddComponent, Instantiate,
// SetActive), OnDestroy on Destroy, "destroyed objects equal null", a time and a random source
// that the host drives, and the few UI and texture pieces the enemy HUD uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private bool _destroyed;
        public virtual string name { get; set; }

        internal bool IsAlive => !_destroyed;
        internal void MarkDestroyed() => _destroyed = true;

        public static implicit operator bool(Object o) => o is object && !o._destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>Copies the object and its children; the copy is named "name(Clone)" and woken.</summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The rotation argument is ignored here, while Unity applies it to the copy; only the
            // position is set.
            GameObject copy = GameObject.CloneHierarchy(original, null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.WakeIfActive();
            return copy;
        }

        /// <summary>Destroys at once (Unity waits for the frame's end), calling OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyAll();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private readonly HashSet<Component> _awoken = new HashSet<Component>();
        private bool _activeSelf = true;

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)Attach(transformType);
            foreach (Type t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        private GameObject(string name, bool _) { this.name = name; }

        private Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            _components.Add(c);
            return c;
        }

        public Component AddComponent(Type type)
        {
            Component c = Attach(type);
            if (activeInHierarchy) Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => (T)(object)_components.FirstOrDefault(c => c is T && c);
        public Component GetComponent(string type) => _components.FirstOrDefault(c => c.GetType().Name == type && c);

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            found.AddRange(_components.Where(c => c is T && c).Cast<T>());
            foreach (Transform child in transform.Children) child.gameObject.Collect(found, includeInactive);
        }

        public void SetActive(bool value)
        {
            // Unlike Unity, no OnEnable or OnDisable is sent when the object is switched on or
            // off; switching on only sends Awake to components that have not yet had it.
            _activeSelf = value;
            if (value) WakeIfActive();
        }

        internal void WakeIfActive()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in _components.ToArray()) Wake(c);
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.WakeIfActive();
        }

        private void Wake(Component c)
        {
            if (c && _awoken.Add(c)) CallMessage(c, "Awake");
        }

        /// <summary>Calls the most derived method of that name, private ones included, as Unity's messages do.</summary>
        internal static void CallMessage(Component c, string message)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(c, null); }
                catch (TargetInvocationException e) { throw e.InnerException; }
                return;
            }
        }

        internal void RemoveComponent(Component c)
        {
            if (!_components.Remove(c)) return;
            if (_awoken.Remove(c)) CallMessage(c, "OnDestroy");
            c.MarkDestroyed();
        }

        internal void DestroyAll()
        {
            foreach (Transform child in transform.Children.ToArray()) child.gameObject.DestroyAll();
            foreach (Component c in _components.Where(c => !(c is Transform)).ToArray()) RemoveComponent(c);
            transform.SetParent(null, true);
            transform.MarkDestroyed();
            MarkDestroyed();
        }

        /// <summary>
        /// Copies every component field by field. Fields pointing at objects inside the copied
        /// hierarchy are pointed at their copies, as Unity does; everything else is shared.
        /// </summary>
        internal static GameObject CloneHierarchy(GameObject original, Transform parent)
        {
            var map = new Dictionary<object, object>();
            GameObject copy = CloneNode(original, map);
            foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
            {
                for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object v = f.GetValue(c);
                        if (v != null && map.TryGetValue(v, out object mapped)) f.SetValue(c, mapped);
                    }
                }
            }
            copy.transform.SetParent(parent, false);
            return copy;
        }

        private static GameObject CloneNode(GameObject original, Dictionary<object, object> map)
        {
            var copy = new GameObject(original.name, false) { _activeSelf = original._activeSelf };
            map[original] = copy;
            foreach (Component c in original._components)
            {
                Component cc = c.CloneFor(copy);
                copy._components.Add(cc);
                map[c] = cc;
                if (cc is Transform t) copy.transform = t;
            }
            foreach (Transform child in original.transform.Children)
                CloneNode(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal virtual Component CloneFor(GameObject owner)
        {
            var copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour { }

    /// <summary>Position and scale only: rotation is not modelled, and forward is kept as a plain direction.</summary>
    public class Transform : Component
    {
        private readonly List<Transform> _children = new List<Transform>();
        private Vector3 _forward = new Vector3(0f, 0f, 1f);

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        internal IReadOnlyList<Transform> Children => _children;

        public Vector3 forward { get => _forward; set => _forward = value.normalized; }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Vector3 TransformPoint(Vector3 p) => position + Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, d = p - position;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 world = position;
            parent?._children.Remove(this);
            parent = newParent;
            newParent?._children.Add(this);
            if (worldPositionStays) position = world;
        }

        internal override Component CloneFor(GameObject owner)
        {
            // A fresh Transform keeps the local values; the hierarchy is rebuilt by the caller.
            var copy = (Transform)Activator.CreateInstance(GetType(), true);
            copy.gameObject = owner;
            copy.localPosition = localPosition;
            copy.localScale = localScale;
            copy._forward = _forward;
            CopyExtra(copy);
            return copy;
        }

        protected virtual void CopyExtra(Transform copy) { }
    }

    public class RectTransform : Transform
    {
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        protected override void CopyExtra(Transform copy)
        {
            var r = (RectTransform)copy;
            r.pivot = pivot;
            r.sizeDelta = sizeDelta;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1e-5f ? this / m : zero;
            }
        }

        public void Normalize() => this = normalized;

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        public static Quaternion identity => default;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class ColorUtility
    {
        /// <summary>Reads "#RGB", "#RRGGBB" or "#RRGGBBAA".</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = default;
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') return false;
            string hex = htmlString.Substring(1);
            if (hex.Length == 3) hex = string.Concat(hex.Select(ch => new string(ch, 2)));
            if (hex.Length == 6) hex += "FF";
            if (hex.Length != 8 || !uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            color = new Color((v >> 24 & 0xFF) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }

        public static string ToHtmlStringRGB(Color color) =>
            $"{Byte(color.r):X2}{Byte(color.g):X2}{Byte(color.b):X2}";

        private static int Byte(float channel) => (int)Math.Round(Mathf.Clamp(channel, 0f, 1f) * 255f);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static bool Approximately(float a, float b) =>
            Math.Abs(a - b) <= 1e-5f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
    }

    /// <summary>The game time in seconds, advanced by the host.</summary>
    public static class Time
    {
        /// <summary>
        /// Unity's Time.time has only a getter and advances each frame on its own; here it changes
        /// only when the host assigns it.
        /// </summary>
        public static float time { get; set; }
    }

    /// <summary>A seedable random source: float ranges include both ends, int ranges exclude the maximum.</summary>
    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed) => s_random = new System.Random(seed);

        public static float value => (float)s_random.NextDouble();

        public static float Range(float minInclusive, float maxInclusive) =>
            minInclusive + (float)s_random.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in this in-memory dictionary and are lost when the process ends,
        /// whereas Unity writes PlayerPrefs to persistent storage.
        /// </summary>
        private static readonly Dictionary<string, string> s_strings = new Dictionary<string, string>();
        public static string GetString(string key, string defaultValue) => s_strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => s_strings[key] = value;
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
    }

    /// <summary>Named colour properties, as a shader would expose them.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
        }

        public bool HasProperty(string propertyName) => _colors.ContainsKey(propertyName);
        public Color GetColor(string propertyName) => _colors.TryGetValue(propertyName, out Color c) ? c : default;
        public void SetColor(string propertyName, Color color) => _colors[propertyName] = color;
    }

    public class Renderer : Component
    {
        private Material[] _materials;

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];

        /// <summary>As in Unity, the first read gives this renderer its own copies of the shared materials.</summary>
        public Material[] materials
        {
            get => _materials ?? (_materials = sharedMaterials.Select(m => new Material(m)).ToArray());
            set => _materials = value;
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            // The texture format and mipChain arguments are ignored, and no pixel storage is
            // allocated, unlike Unity's Texture2D.
            this.width = width;
            this.height = height;
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] s_pngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        /// <summary>Accepts PNG data only: the texture takes the width and height of its IHDR chunk.</summary>
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Unlike Unity, which also loads JPG data and decodes the pixels into the texture,
            // this reads only the PNG header size and leaves the pixels undecoded.
            if (tex == null || data == null || data.Length < 24) return false;
            if (!data.Take(8).SequenceEqual(s_pngSignature)) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            int w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            int h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            if (w <= 0 || h <= 0) return false;
            tex.width = w;
            tex.height = h;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, name = texture.name };
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;

    public struct TMP_CharacterInfo
    {
        public char character;
        public float ascender;
        public float descender;
        public Vector3 bottomLeft;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
        public TMP_TextInfo textInfo { get; private set; } = new TMP_TextInfo();

        /// <summary>
        /// Lays the visible characters (rich-text tags left out) on one line from x = 0, each glyph
        /// half the font size wide, rising 0.8 and dropping 0.2 of the font size about the baseline.
        /// </summary>
        public void ForceMeshUpdate()
        {
            var visible = new List<char>();
            string t = text ?? "";
            for (int i = 0; i < t.Length; i++)
            {
                int close = t[i] == '<' ? t.IndexOf('>', i) : -1;
                if (close > i) { i = close; continue; }
                visible.Add(t[i]);
            }
            float advance = fontSize * 0.5f, ascender = fontSize * 0.8f, descender = -fontSize * 0.2f;
            var info = new TMP_TextInfo { characterCount = visible.Count, characterInfo = new TMP_CharacterInfo[visible.Count] };
            for (int i = 0; i < visible.Count; i++)
            {
                info.characterInfo[i] = new TMP_CharacterInfo
                {
                    character = visible[i],
                    ascender = ascender,
                    descender = descender,
                    bottomLeft = new Vector3(i * advance, descender, 0f),
                };
            }
            textInfo = info;
        }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
