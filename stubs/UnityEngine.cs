// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering, UnityEngine.Networking), which no registry serves.
// A plain live scene of GameObjects that Engine.Step advances one fixed step at a time, CPU textures and box-collider
// raycasts, with only the members that the plug-in and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }
        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        /// <summary>At once, a GameObject with its children and components.</summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                Engine.scene.Remove(gameObject);
                gameObject.transform.SetParent(null, false);
                foreach (Transform child in gameObject.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component component in gameObject.components.ToArray()) Destroy(component);
            }
            else if (obj is Component component) { component.gameObject.components.Remove(component); Engine.Send(component, "OnDestroy"); }
        }

        public static T[] FindObjectsOfType<T>() where T : Object => Engine.scene.ToArray().SelectMany(gameObject => gameObject.components.OfType<T>()).ToArray();

        /// <summary>Deep-clones a hierarchy into the scene; references to objects inside it, also inside arrays of structs, point at their clones.</summary>
        public static GameObject Instantiate(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = Copy(original, map);
            foreach (Component component in map.Values.OfType<Component>().Where(component => !(component is Transform)))
                for (Type type = component.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) field.SetValue(component, Remap(field.GetValue(component), map));
            return clone;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> map)
        {
            // Unity appends "(Clone)" to the root clone's name and sends Awake to the copied
            // components. Here names are kept as they are, no message is sent, and only position
            // and layer are carried over besides the components.
            var clone = new GameObject(original.name) { layer = original.layer };
            clone.transform.position = original.transform.position;
            map[original] = clone; map[original.transform] = clone.transform;
            foreach (Component component in original.components.Where(component => !(component is Transform)))
            {
                var copy = (Component)component.MemberwiseClone();
                copy.gameObject = clone; clone.components.Add(copy); map[component] = copy;
            }
            foreach (Transform child in original.transform.children) Copy(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj) return map.TryGetValue(obj, out Object clone) ? clone : obj;
            if (!(value is Array source)) return value;
            var array = (Array)source.Clone();
            for (int i = 0; i < array.Length; i++)
            {
                object element = array.GetValue(i);
                if (element is ValueType && !(element is Enum) && !element.GetType().IsPrimitive)
                    foreach (FieldInfo field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) field.SetValue(element, Remap(field.GetValue(element), map));
                else element = Remap(element, map);
                array.SetValue(element, i);
            }
            return array;
        }
    }

    /// <summary>The host's handle on the engine loop.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();

        public static void Step()
        {
            foreach (MonoBehaviour behaviour in Object.FindObjectsOfType<MonoBehaviour>()) if (behaviour) Send(behaviour, "FixedUpdate");
        }

        /// <summary>Takes a hierarchy out of the live scene, as a prefab asset.</summary>
        internal static void ToAsset(GameObject gameObject)
        {
            scene.Remove(gameObject);
            foreach (Transform child in gameObject.transform.children) ToAsset(child.gameObject);
        }

        internal static void Send(Component component, string message)
        {
            for (Type type = component.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) { method.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null); return; }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.scene.Add(this);
        }

        /// <summary>
        /// Unity follows Awake with OnEnable and later Start; this stub sends only Awake.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// includeInactive is ignored because nothing here is ever inactive, whereas Unity skips
        /// inactive children when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component => components.OfType<T>().Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public sealed class Transform : Component
    {
        public Vector3 position;
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// worldPositionStays is ignored and position is never relative to the parent, unlike
        /// Unity, where a child moves with its parent.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        public static void print(object message) { Console.WriteLine(message); }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public sealed class BoxCollider : Component { public Vector3 center, size; }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 left => new Vector3(-1f, 0f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        /// <summary>
        /// Any index other than 0 or 1 reads z here; Unity throws for an index outside 0 to 2.
        /// </summary>
        public float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector gives NaN components here, whereas Unity returns the zero vector when the
        /// magnitude is too small. Ray and Raycast both use this.
        /// </summary>
        public Vector3 normalized => this * (1f / magnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    /// <summary>A rotation, kept as the Euler angles it was made from.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { eulerAngles = new Vector3(x, y, z) };
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit { public Vector3 point, normal; public float distance; }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The nearest box face that the ray enters; a ray starting inside a box passes through it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool found = false;
            direction = direction.normalized;
            foreach (BoxCollider box in Object.FindObjectsOfType<BoxCollider>())
            {
                if ((layerMask & 1 << box.gameObject.layer) == 0) continue;
                Vector3 min = box.transform.position + box.center - box.size * .5f, max = min + box.size;
                float near = 0f, far = maxDistance, sign = 0f;
                int axis = -1;
                for (int a = 0; a < 3 && near <= far; a++)
                {
                    if (direction[a] == 0f) { if (origin[a] < min[a] || origin[a] > max[a]) far = -1f; continue; }
                    float enter = (min[a] - origin[a]) / direction[a], exit = (max[a] - origin[a]) / direction[a], side = -1f;
                    if (enter > exit) { (enter, exit) = (exit, enter); side = 1f; }
                    if (enter > near) { near = enter; axis = a; sign = side; }
                    far = Math.Min(far, exit);
                }
                if (axis < 0 || near > far || found && near >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { point = origin + direction * near, normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f), distance = near };
                found = true;
            }
            return found;
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Cos(float f) => MathF.Cos(f);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();
        /// <summary>
        /// NextDouble stays below 1, so maxInclusive is never returned, unlike Unity's float Range,
        /// which can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)generator.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        public static float fixedDeltaTime { get; set; } = .02f;
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    /// <summary>Holds the properties that its shader was made with; values set under other names are dropped.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> properties;
        internal Material(string name, params string[] propertyNames) { this.name = name; properties = propertyNames.ToDictionary(property => property, property => (object)null); }
        public Material(Material source) { name = source.name; properties = new Dictionary<string, object>(source.properties); }
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public Texture GetTexture(string name) => HasProperty(name) ? properties[name] as Texture : null;
        public void SetTexture(string name, Texture value) { Set(name, value); }
        public void SetColor(string name, Color value) { Set(name, value); }
        public void SetFloat(string name, float value) { Set(name, value); }
        void Set(string name, object value) { if (HasProperty(name)) properties[name] = value; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 }

    public class Texture : Object
    {
        internal Color[] gpu; // what the graphics card holds, which Graphics.Blit reads
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels are set on the CPU copy; Apply uploads them, and can drop the CPU copy.</summary>
    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; pixels = new Color[width * height]; gpu = new Color[width * height]; }
        public static Texture2D whiteTexture { get; } = Filled(4, 4, Color.white);
        internal static Texture2D Filled(int width, int height, Color color)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels(Enumerable.Repeat(color, width * height).ToArray());
            texture.Apply();
            return texture;
        }
        /// <summary>
        /// Unity throws UnityException for an unreadable texture; this stub throws
        /// InvalidOperationException.
        /// </summary>
        public Color[] GetPixels() => (Color[])(pixels ?? throw new InvalidOperationException("Texture '" + name + "' is not readable.")).Clone();
        public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
        public void Apply() { Apply(true, false); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            gpu = (Color[])pixels.Clone();
            if (makeNoLongerReadable) pixels = null;
        }
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++) pixels[(destY + y) * width + destX + x] = from.gpu[((int)source.y + y) * from.width + (int)source.x + x];
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Unity pools temporary textures and can hand back one released earlier. Here each call
        /// makes a new texture, depth and format are ignored, and ReleaseTemporary destroys it.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture { width = width, height = height, gpu = new Color[width * height] };
        public static void ReleaseTemporary(RenderTexture temp) { Object.Destroy(temp); }
    }

    public static class Graphics
    {
        /// <summary>Scales by nearest pixel.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Unity makes dest the active render texture after a Blit. This stub leaves
            // RenderTexture.active as it was, and ReadPixels reads whatever is active.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++) dest.gpu[y * dest.width + x] = source.gpu[y * source.height / dest.height * source.width + x * source.width / dest.width];
        }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, textureRect = rect };
    }

    /// <summary>sharedMaterials hands out a copy of the array, as the engine does.</summary>
    public class Renderer : Component
    {
        Material[] materials = Array.Empty<Material>();
        public Material[] sharedMaterials { get => (Material[])materials.Clone(); set => materials = (Material[])value.Clone(); }
        public Material sharedMaterial { get => materials.Length > 0 ? materials[0] : null; set => materials = new[] { value }; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] positions = Array.Empty<Vector3>();
        public bool useWorldSpace { get; set; }
        public bool loop { get; set; }
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
        public Vector3 GetPosition(int index) => positions[index];
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        /// <summary>Set by the host while it serves the game.</summary>
        public static bool active { get; set; }
    }
}
