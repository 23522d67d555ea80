/*
 * Stand-in for the Unity engine: only the members Luminous Entity calls, with the little behaviour
 * its results rest on (components and hierarchy, active state, destruction that compares equal to
 * null, transforms with real rotations, mesh normals, clips and sources that hold their state).
 * Nothing is rendered or played. Time.Frame, which runs one frame, and Shader.NotInBuild are the
 * hosts' own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Equality is by reference, as in the engine.
    public class Object
    {
        private static int nextId;
        private readonly int id = ++nextId;
        internal bool destroyed;
        public virtual string name { get; set; }
        public int GetInstanceID() => id;

        // Destruction is immediate here; the engine defers it to the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray()) Destroy(child.gameObject);
                foreach (Component c in go.components) c.destroyed = true;
                go.transform.parent?.children.Remove(go.transform);
                GameObject.all.Remove(go);
            }
            else if (obj is Component c) c.gameObject.components.Remove(c);
            obj.destroyed = true;
        }

        // The hosts' way to find what the plug-in created.
        public static T[] FindObjectsOfType<T>() where T : Object =>
            GameObject.all.SelectMany(g => g.components.Cast<Object>().Prepend(g)).OfType<T>().ToArray();

        private static Object Live(Object o) => o is null || o.destroyed ? null : o;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            all.Add(this);
        }

        /// <summary>
        /// The MeshFilter made here has no mesh, so sharedMesh stays null; Unity gives a Quad
        /// primitive its built-in quad mesh and a MeshCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            go.AddComponent<Collider>();
            return go;
        }

        /// <summary>
        /// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
        /// behaviours when its active state changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        // Runs the new component's own Awake at once, as the engine does.
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Awake runs here even when the object or a parent is inactive, and OnEnable is never
            // called; Unity holds Awake back until the object becomes active, then calls OnEnable.
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(c, null);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive) => Under(typeof(T), includeInactive).OfType<T>().FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive) => Under(type, includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Under(typeof(T), includeInactive).OfType<T>().ToArray();

        // This object first, then its children depth first; inactive ones only when asked for.
        private IEnumerable<Component> Under(Type type, bool includeInactive) =>
            !includeInactive && !activeInHierarchy ? Enumerable.Empty<Component>()
            : components.Where(type.IsInstanceOfType).Concat(transform.children.SelectMany(t => t.gameObject.Under(type, includeInactive)));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        /// <summary>
        /// Every parent is searched whatever its active state; Unity's overload without arguments
        /// returns only components on active objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = new Quaternion(N.Quaternion.Identity);
        public Vector3 localScale = Vector3.one;

        // Only worldPositionStays = false is used, so the local values are kept.
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public Vector3 position => parent == null ? localPosition : parent.TransformPoint(localPosition);
        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : new Quaternion(N.Quaternion.Inverse(parent.rotation.q)) * value;
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r)
        {
            localPosition = parent == null ? p : parent.InverseTransformPoint(p);
            rotation = r;
        }

        private Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPosition + localRotation * Vector3.From(localScale.Num * p.Num);
            return parent == null ? local : parent.TransformPoint(local);
        }

        private Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = (parent == null ? p : parent.InverseTransformPoint(p)) - localPosition;
            return Vector3.From(N.Vector3.Transform(local.Num, N.Quaternion.Inverse(localRotation.q)) / localScale.Num);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Collider : Component { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public LightShadows shadows;
        public float intensity, range;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any active, enabled camera counts, taking the first found; Unity's Camera.main takes
        /// only an enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, playOnAwake;
        /// <summary>
        /// These fields all start at 0 here; Unity starts an AudioSource with volume 1 and nonzero
        /// distances and doppler level.
        /// </summary>
        public float volume, time, spatialBlend, minDistance, maxDistance, dopplerLevel;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying is set even when clip is null or the object is inactive; Unity plays nothing
        /// in those cases and isPlaying stays false.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        internal float[] data;

        // Not streamed: the reader fills every sample once, here.
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback)
        {
            AudioClip clip = new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
            pcmreadercallback(clip.data);
            return clip;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        public Rendering.IndexFormat indexFormat;
        /// <summary>
        /// This getter hands out the stored array itself, so edits to it change the mesh; Unity's
        /// triangles getter returns a copy.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        // Copies go in and out, as in the engine, so a caller may edit what it gets.
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
        public void SetVertices(List<Vector3> v) => verts = v.ToArray();
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        /// <summary>
        /// Bounds are not kept here at all, so this does nothing; Unity computes the bounding box
        /// from the vertices.
        /// </summary>
        public void RecalculateBounds() { }

        // Area-weighted face normals summed per vertex; a clockwise triangle faces the viewer.
        public void RecalculateNormals()
        {
            N.Vector3[] sum = new N.Vector3[verts.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                N.Vector3 f = N.Vector3.Cross(verts[b].Num - verts[a].Num, verts[c].Num - verts[a].Num);
                sum[a] += f; sum[b] += f; sum[c] += f;
            }
            norms = sum.Select(n => Vector3.From(n == N.Vector3.Zero ? n : N.Vector3.Normalize(n))).ToArray();
        }
    }

    public class Shader : Object
    {
        // The hosts' list of shaders left out of the game build; Find does not return those.
        public static readonly HashSet<string> NotInBuild = new HashSet<string>();
        public static Shader Find(string name) => NotInBuild.Contains(name) ? null : new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader;
        public Color color;
        public Texture mainTexture;
        public int renderQueue;
        public Material(Shader shader) { this.shader = shader; }
        public void EnableKeyword(string keyword) { }
        public void SetColor(string property, Color value) => colors[property] = value;
        /// <summary>
        /// Only names passed to SetColor count here; Unity answers from the shader's declared
        /// properties, whatever has been set.
        /// </summary>
        public bool HasProperty(string property) => colors.ContainsKey(property);
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Size and format are dropped and pixels are never kept, so nothing can be read back from
        /// this texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }
        public void SetPixels32(Color32[] colors) { }
        public void Apply() { }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }

        // Advances the clock and runs LateUpdate of each live, enabled behaviour on an active object.
        public static void Frame(float dt)
        {
            // Only LateUpdate is run; Unity also runs Start before an object's first frame and
            // Update before LateUpdate, and neither is called here.
            deltaTime = dt;
            time += dt;
            foreach (GameObject go in GameObject.all.ToArray())
                foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
                    if (!b.destroyed && b.isActiveAndEnabled)
                        b.GetType().GetMethod("LateUpdate", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, null);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        internal N.Vector3 Num => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
        public static Vector3 Min(Vector3 a, Vector3 b) => From(N.Vector3.Min(a.Num, b.Num));
        public static Vector3 Max(Vector3 a, Vector3 b) => From(N.Vector3.Max(a.Num, b.Num));
        public static Vector3 operator +(Vector3 a, Vector3 b) => From(a.Num + b.Num);
        public static Vector3 operator -(Vector3 a, Vector3 b) => From(a.Num - b.Num);
        public static Vector3 operator *(Vector3 a, float d) => From(a.Num * d);
        public static Vector3 operator /(Vector3 a, float d) => From(a.Num / d);
    }

    // Same rotation conventions as the engine: Euler applies Z, then X, then Y; a * b applies b first.
    public struct Quaternion
    {
        internal N.Quaternion q;
        internal Quaternion(N.Quaternion q) { this.q = q; }

        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        // Rows of the matrix are where the x, y and z axes go.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            // A zero forward gives NaN through Normalize here; Unity logs that the viewing vector
            // is zero and returns the identity rotation.
            N.Vector3 z = N.Vector3.Normalize(forward.Num), x = N.Vector3.Normalize(N.Vector3.Cross(upwards.Num, z)), y = N.Vector3.Cross(z, x);
            return new Quaternion(N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(x.X, x.Y, x.Z, 0, y.X, y.Y, y.Z, 0, z.X, z.Y, z.Z, 0, 0, 0, 0, 1)));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);
        public static Vector3 operator *(Quaternion r, Vector3 v) => Vector3.From(N.Vector3.Transform(v.Num, r.q));
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color operator *(Color c, float d) => new Color(c.r * d, c.g * d, c.b * d, c.a * d);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180f / MathF.PI, Deg2Rad = MathF.PI / 180f;
        public static float Sqrt(float f) => MathF.Sqrt(f);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Clamp01(float f) => Math.Clamp(f, 0f, 1f);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            MathF.Abs(target - current) <= maxDelta ? target : current + MathF.Sign(target - current) * maxDelta;
    }

    public enum PrimitiveType { Quad }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum AudioRolloffMode { Linear }
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Clamp }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off }
    public enum IndexFormat { UInt16, UInt32 }
}
