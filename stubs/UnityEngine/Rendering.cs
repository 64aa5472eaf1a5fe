// Stand-in for Unity's rendering, animation and audio: placeholders that keep what the scripts set and answer what they read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        /// <summary>
        /// Plain shared arrays in this stub, whereas Unity's triangles, normals and uv properties
        /// give and take copies.
        /// </summary>
        public int[] triangles = new int[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Bounds bounds;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set { m_Vertices = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public int vertexCount => m_Vertices.Length;

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }

        /// <summary>A placeholder box mesh of the given size around the given centre.</summary>
        public static Mesh Box(Vector3 center, Vector3 size, string name = "Box")
        {
            var verts = new Vector3[8];
            for (int i = 0; i < 8; i++)
                verts[i] = center + new Vector3((i & 1) == 0 ? -size.x : size.x, (i & 2) == 0 ? -size.y : size.y, (i & 4) == 0 ? -size.z : size.z) * 0.5f;
            return new Mesh { name = name, vertices = verts };
        }

        /// <summary>Merges the instances' vertices, each through its matrix when useMatrices is set.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            // This stub merges only vertices and ignores mergeSubMeshes, whereas Unity also
            // combines triangles, normals, UVs and submeshes.
            var all = new List<Vector3>();
            foreach (CombineInstance ci in combine)
            {
                if (!ci.mesh) continue;
                foreach (Vector3 v in ci.mesh.m_Vertices) all.Add(useMatrices ? ci.transform.MultiplyPoint3x4(v) : v);
            }
            vertices = all.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Here mesh is the same object as sharedMesh, whereas in Unity reading mesh gives the
        /// filter its own copy.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly List<string> names = new List<string>();

        /// <summary>
        /// This stub makes a new Shader for any name, whereas Unity gives null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) { id = names.Count; ids[name] = id; names.Add(name); }
            return id;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public float GetFloat(string property) => floats.TryGetValue(property, out float v) ? v : 0f;
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetFloat(int id, float value) => floats[Shader.names[id]] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out Color c) ? c : Color.black;
        public void SetColor(string property, Color value) => colors[property] = value;

        internal override Object ShallowCopy()
        {
            var copy = (Material)base.ShallowCopy();
            copy.floats = new Dictionary<string, float>(floats);
            copy.colors = new Dictionary<string, Color>(colors);
            return copy;
        }
    }

    public class Renderer : Component
    {
        internal bool m_Enabled = true;
        public Material[] sharedMaterials = new Material[0];
        [NonSerialized] bool instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; instanced = false; }
        }

        /// <summary>As in Unity, reading material gives this renderer its own copy, made once.</summary>
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])sharedMaterials.Clone(); }
            set { sharedMaterials = (Material[])value.Clone(); instanced = true; }
        }

        void Instance()
        {
            if (instanced) return;
            instanced = true;
            for (int i = 0; i < sharedMaterials.Length; i++)
                if (sharedMaterials[i] != null) sharedMaterials[i] = new Material(sharedMaterials[i]) { name = sharedMaterials[i].name + " (Instance)" };
        }

        internal virtual Mesh DrawnMesh => GetComponent<MeshFilter>()?.sharedMesh;

        /// <summary>The mesh's bounds through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Mesh m = DrawnMesh;
                return m ? transform.localToWorldMatrix.TransformBounds(m.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        internal override Mesh DrawnMesh => sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        /// <summary>
        /// Does nothing in this stub, whereas Unity removes the trail's points.
        /// </summary>
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh;
        internal override Mesh DrawnMesh => mesh;
    }

    public class LODGroup : Component { }

    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public string text = "";
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public DepthTextureMode depthTextureMode;

        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.destroyed);
                return cameras.Find(c => c.isActiveAndEnabled && c.CompareTag("MainCamera"));
            }
        }

        /// <summary>Pixels from the bottom left, and the distance in front of the camera as z.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            // Here a point at or behind the camera gives (-1, -1, z), whereas Unity still projects
            // it, mirrored, with a negative z.
            if (local.z <= 1e-4f) return new Vector3(-1, -1, local.z);
            float f = 1f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            float x = local.x / local.z * f / aspect, y = local.y / local.z * f;
            return new Vector3((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height, local.z);
        }

        internal override void Bind() => cameras.Add(this);
        internal override void Unbind() => cameras.Remove(this);
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public float length { get; internal set; }
        public bool IsName(string name) => state == name;
    }

    /// <summary>
    /// Keeps the state played on each layer, its parameters and layer weights. The scene sets up each
    /// state's clip: its length, its animation events (a method of the object's scripts called at a time)
    /// and the children it shows at a time.
    /// </summary>
    public class Animator : Behaviour
    {
        static readonly List<Animator> animators = new List<Animator>();
        public float speed = 1f;
        public string defaultState = "Idle";
        public List<AnimationClipInfo> clips = new List<AnimationClipInfo>();
        [NonSerialized] readonly Dictionary<int, string> states = new Dictionary<int, string>();
        [NonSerialized] readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] float stateTime;

        [Serializable]
        public class AnimationClipInfo
        {
            public string state;
            public float length = 1f;
            public int layer;
            public List<float> eventTimes = new List<float>();
            public List<string> eventMethods = new List<string>();
            public List<float> showTimes = new List<float>();
            public List<string> showChildren = new List<string>();
        }

        AnimationClipInfo Clip(string state) => clips.Find(c => c.state == state);

        public void Play(string stateName) => Play(stateName, -1, 0f);

        public void Play(string stateName, int layer, float normalizedTime)
        {
            AnimationClipInfo clip = Clip(stateName);
            if (layer < 0) layer = clip?.layer ?? 0;
            states[layer] = stateName;
            if (layer == 0) stateTime = normalizedTime * (clip?.length ?? 1f) - 1e-6f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            string state = states.TryGetValue(layerIndex, out string s) ? s : defaultState;
            return new AnimatorStateInfo { state = state, length = Clip(state)?.length ?? 1f };
        }

        public void SetLayerWeight(int layerIndex, float weight) => weights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => weights.TryGetValue(layerIndex, out float w) ? w : layerIndex == 0 ? 1f : 0f;
        public float GetFloat(string name) => floats.TryGetValue(name, out float f) ? f : 0f;
        public void SetFloat(string name, float value) => floats[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool b) && b;
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// This stub keeps a trigger as a bool that stays true until SetBool clears it, whereas
        /// Unity resets a trigger when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => bools[name] = true;

        internal override void Bind() => animators.Add(this);
        internal override void Unbind() => animators.Remove(this);

        /// <summary>Advances the base layer's state and fires its animation events, once a frame after Update.</summary>
        internal static void UpdateAll(float deltaTime)
        {
            foreach (Animator a in animators.ToArray())
            {
                if (a.destroyed || !a.isActiveAndEnabled) continue;
                AnimationClipInfo clip = a.Clip(a.GetCurrentAnimatorStateInfo(0).state);
                float before = a.stateTime;
                // Here stateTime only grows and never wraps at the clip's length, so each event
                // fires once per Play, whereas a looping Unity clip fires its events on every
                // loop.
                a.stateTime += deltaTime * a.speed;
                if (clip == null) continue;
                for (int i = 0; i < clip.showTimes.Count; i++)
                    if (clip.showTimes[i] > before && clip.showTimes[i] <= a.stateTime)
                        a.transform.Find(clip.showChildren[i])?.gameObject.SetActive(true);
                for (int i = 0; i < clip.eventTimes.Count; i++)
                    if (clip.eventTimes[i] > before && clip.eventTimes[i] <= a.stateTime && a.isActiveAndEnabled)
                        Engine.SendMessage(a.gameObject, clip.eventMethods[i], null);
            }
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public int maxParticles = 1000;
        public bool startRotation3D;
        public MinMaxCurve startRotationZ;
        public bool velocityEnabled;
        public MinMaxCurve velocityZ;
        public MinMaxCurve rotationX = new MinMaxCurve(0f) { curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)) };
        [NonSerialized] bool playing;

        public bool isPlaying => playing;
        /// <summary>
        /// Play and Stop only set a flag in this stub, so isPlaying stays true until Stop, whereas
        /// Unity emits particles and ends a non-looping system by itself.
        /// </summary>
        public void Play() => playing = true;
        public void Stop() => playing = false;

        public MainModule main => new MainModule(this);
        public VelocityOverLifetimeModule velocityOverLifetime => new VelocityOverLifetimeModule(this);
        public RotationOverLifetimeModule rotationOverLifetime => new RotationOverLifetimeModule(this);

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration => ps.duration;
            public int maxParticles { get => ps.maxParticles; set => ps.maxParticles = value; }
            public bool startRotation3D { get => ps.startRotation3D; set => ps.startRotation3D = value; }
            public MinMaxCurve startRotationZ { get => ps.startRotationZ; set => ps.startRotationZ = value; }
        }

        public struct VelocityOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal VelocityOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get => ps.velocityEnabled; set => ps.velocityEnabled = value; }
            public MinMaxCurve z { get => ps.velocityZ; set => ps.velocityZ = value; }
        }

        public struct RotationOverLifetimeModule
        {
            readonly ParticleSystem ps;
            internal RotationOverLifetimeModule(ParticleSystem ps) { this.ps = ps; }
            public MinMaxCurve x { get => ps.rotationX; set => ps.rotationX = value; }
        }

        public struct MinMaxCurve
        {
            public float constantMin, constantMax;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { constantMin = constantMax = constant; curve = null; }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curve = null; }
        }
    }

    public class AudioClip : Object
    {
        public float length = 1f;
    }

    /// <summary>A sound source; playing prints one line with the clip's name.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        public bool loop;
        public float volume = 1f;
        [NonSerialized] bool playing;

        public bool isPlaying => playing;

        public void Play()
        {
            // A muted source does not play at all in this stub, whereas Unity plays it silently,
            // with isPlaying true.
            if (mute || !clip) return;
            // A clip that does not loop is never reported as playing in this stub, whereas Unity
            // reports it as playing until the clip ends.
            playing = loop;
            Console.WriteLine("Audio: " + clip.name);
        }

        public void Stop() => playing = false;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }
}
