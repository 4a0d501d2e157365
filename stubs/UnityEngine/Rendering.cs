// Part of the Unity engine stand-in: renderers, materials, shaders, textures and meshes. Plain: they hold
// what is set and draw nothing; a renderer without a material gets a blank one, as missing art does.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        Shader() { }
        public static Shader Find(string name)
        {
            // An unknown name creates and caches a new shader here, whereas Unity's Shader.Find
            // returns null when no shader has that name.
            if (!found.TryGetValue(name, out Shader s)) found[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        // Replaced, never changed, on a set: a copy made by Instantiate keeps its own values.
        Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader;
        public int renderQueue = 2000;
        internal Material() : this(Shader.Find("Standard")) { }    // a blank material, as missing art is
        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source) { shader = source.shader; name = source.name; renderQueue = source.renderQueue; props = source.props; }
        // Unity's old constructor from shader source: the shader is named after the source's quoted name.
        public Material(string shaderSource)
        {
            int a = shaderSource.IndexOf('"'), b = a < 0 ? -1 : shaderSource.IndexOf('"', a + 1);
            shader = Shader.Find(b > a ? shaderSource.Substring(a + 1, b - a - 1) : "");
            name = "";
        }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        void Set(string prop, object v) => props = new Dictionary<string, object>(props) { [prop] = v };
        public void SetColor(string prop, Color c) => Set(prop, c);
        public void SetFloat(string prop, float f) => Set(prop, f);
        public Color GetColor(string prop) => props.TryGetValue(prop, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        public void SetTexture(string prop, Texture t) => Set(prop, t);
        Texture GetTexture(string prop) => props.TryGetValue(prop, out object v) ? v as Texture : null;
        /// <summary>
        /// Always true here; Unity returns false when the pass can't be used, and then nothing
        /// should be drawn.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; name = ""; }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
        /// <summary>
        /// Copies no pixels here, whereas Unity reads them from the active render target into the
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public int depth;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; name = ""; }
        public void Release() { }
    }

    public class Mesh : Object { }

    public class Renderer : Component
    {
        Material[] mats;
        public bool enabled = true, castShadows = true, receiveShadows = true, useLightProbes;
        /// <summary>
        /// A box of zero size at the object's position here, whereas Unity's bounds enclose what
        /// the renderer draws, in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public Material[] sharedMaterials
        {
            get => mats ??= new[] { new Material { name = "Default-Material" } };
            set => mats = value;
        }
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set { if (sharedMaterials.Length > 0) mats[0] = value; else mats = new[] { value }; }
        }
        // As in Unity, reading material(s) gives this renderer its own copies of the shared ones.
        bool own;
        public Material[] materials
        {
            get
            {
                if (!own) { own = true; mats = System.Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }); }
                return mats;
            }
            set { own = true; mats = value; }
        }
        public Material material { get => materials.Length > 0 ? materials[0] : null; set { own = true; sharedMaterial = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
        public bool updateWhenOffscreen;
    }

    public static class RenderSettings
    {
        public static float fogEndDistance = 300f;
    }

    // Immediate-mode drawing: plain, draws nothing.
    public static class GL
    {
        public const int QUADS = 7;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
    }
}
