// Stand-in for the engine's rendering types (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter,
// Mesh, Material, Shader, Light, LightType, LightShadows, RenderSettings, FogMode, RenderTexture,
// Graphics, GUIText): nothing is drawn, they only hold values. Real: a renderer's bounds from its
// mesh and transform, and the per-renderer material (and mesh filter mesh) copy on first access.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials;
        public bool castShadows = true;
        public bool receiveShadows = true;

        // Materials this renderer made or was given through material/materials (its own copies).
        readonly List<Material> m_own = new List<Material>();

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>
        /// Only checks that the renderer is enabled and its object is active, unlike Unity, where
        /// isVisible is true only while some camera actually renders the object.
        /// </summary>
        public bool isVisible
        {
            get { return m_Enabled && gameObject != null && gameObject.m_active; }
        }

        public Material sharedMaterial
        {
            get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                if (m_Materials == null || m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                }
                m_Materials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return m_Materials == null ? new Material[0] : (Material[])m_Materials.Clone(); }
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// The renderer's own copy of its first material, made on first access as the engine does.
        public Material material
        {
            get { return Own(0); }
            set
            {
                sharedMaterial = value;
                if (value != null)
                {
                    m_own.Add(value);
                }
            }
        }

        public Material[] materials
        {
            get
            {
                Material[] result = new Material[m_Materials == null ? 0 : m_Materials.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = Own(i);
                }
                return result;
            }
            set
            {
                sharedMaterials = value;
                m_own.AddRange(m_Materials);
            }
        }

        Material Own(int index)
        {
            if (m_Materials == null || m_Materials.Length <= index || m_Materials[index] == null)
            {
                return null;
            }
            Material m = m_Materials[index];
            if (!m_own.Contains(m))
            {
                m = new Material(m);
                m.name = m_Materials[index].name + " (Instance)";
                m_Materials[index] = m;
                m_own.Add(m);
            }
            return m;
        }

        /// The world-space box around the mesh (a unit box when there is none).
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalMeshBounds();
                Transform t = transform;
                Vector3 c = local.center, e = local.extents;
                Bounds b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                    b.Encapsulate(t.TransformPoint(c + corner));
                }
                return b;
            }
        }

        internal virtual Bounds LocalMeshBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh mesh = filter == null ? null : filter.sharedMesh;
            return mesh != null ? mesh.bounds : new Bounds(Vector3.zero, Vector3.one);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum SkinQuality
    {
        Auto = 0,
        Bone1 = 1,
        Bones2 = 2,
        Bones4 = 4
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones;
        public Mesh sharedMesh;
        public Bounds localBounds;
        public bool updateWhenOffscreen;
        public SkinQuality quality;

        internal override Bounds LocalMeshBounds()
        {
            return localBounds;
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        Mesh m_own;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        /// The filter's own copy of its mesh, made on first access as the engine does.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null)
                {
                    m_Mesh = new Mesh();
                    m_own = m_Mesh;
                }
                else if (m_Mesh != m_own)
                {
                    Mesh copy = (Mesh)Instantiate(m_Mesh);
                    copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    m_own = copy;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                m_own = value;
            }
        }
    }

    /// Arrays are copied in and out (as the engine does), so a copy made by Instantiate keeps its own.
    public sealed class Mesh : Object
    {
        Vector3[] m_vertices = new Vector3[0];
        Vector3[] m_normals = new Vector3[0];
        Vector4[] m_tangents = new Vector4[0];
        Vector2[] m_uv = new Vector2[0];
        Color[] m_colors = new Color[0];
        int[] m_triangles = new int[0];
        Matrix4x4[] m_bindposes = new Matrix4x4[0];

        public Mesh()
        {
        }

        static T[] Copy<T>(T[] a)
        {
            return a == null ? new T[0] : (T[])a.Clone();
        }

        public Vector3[] vertices
        {
            get { return Copy(m_vertices); }
            set
            {
                m_vertices = Copy(value);
                RecalculateBounds();
            }
        }

        public Vector3[] normals { get { return Copy(m_normals); } set { m_normals = Copy(value); } }
        public Vector4[] tangents { get { return Copy(m_tangents); } set { m_tangents = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_uv); } set { m_uv = Copy(value); } }
        public Color[] colors { get { return Copy(m_colors); } set { m_colors = Copy(value); } }
        public int[] triangles { get { return Copy(m_triangles); } set { m_triangles = Copy(value); } }
        public Matrix4x4[] bindposes { get { return Copy(m_bindposes); } set { m_bindposes = Copy(value); } }
        public Bounds bounds { get; set; }

        public int vertexCount
        {
            get { return m_vertices.Length; }
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            foreach (Vector3 v in m_vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }
    }

    /// Properties are kept by name; each change replaces the table, so a copy made by Instantiate
    /// never shares changes with its original.
    public class Material : Object
    {
        Dictionary<string, object> m_props = new Dictionary<string, object>();

        // A material asset always has a shader; one written in a view without one gets the default.
        Material()
        {
            shader = Shader.Find("Diffuse");
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            if (source != null)
            {
                shader = source.shader;
                name = source.name;
                m_props = new Dictionary<string, object>(source.m_props);
            }
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset("_MainTex"); }
            set { SetTextureOffset("_MainTex", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale("_MainTex"); }
            set { SetTextureScale("_MainTex", value); }
        }

        void Set(string key, object value)
        {
            Dictionary<string, object> props = new Dictionary<string, object>(m_props);
            props[key] = value;
            m_props = props;
        }

        T Get<T>(string key, T fallback)
        {
            object v;
            return m_props.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        public bool HasProperty(string propertyName)
        {
            // Answers from the names set on this material, plus _Color and _MainTex, whatever its
            // shader declares, unlike Unity, which asks the material's shader for the property.
            return m_props.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
        }

        /// An unset colour reads white, the usual default of a shader's colour.
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetColor(string propertyName, Color color) { Set(propertyName, color); }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetFloat(string propertyName, float value) { Set(propertyName, value); }
        /// <summary>
        /// Values are matched by their stored type, so a property set with SetColor reads as zero
        /// here, unlike Unity, where colour and vector properties share the same storage.
        /// </summary>
        public Vector4 GetVector(string propertyName) { return Get(propertyName, Vector4.zero); }
        public void SetVector(string propertyName, Vector4 vector) { Set(propertyName, vector); }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTexture(string propertyName, Texture texture) { Set(propertyName, texture); }
        public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "@offset", Vector2.zero); }
        public void SetTextureOffset(string propertyName, Vector2 offset) { Set(propertyName + "@offset", offset); }
        public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "@scale", Vector2.one); }
        public void SetTextureScale(string propertyName, Vector2 scale) { Set(propertyName + "@scale", scale); }

        public bool SetPass(int pass)
        {
            // Always reports success and sets no render state, unlike Unity, where SetPass
            // activates that shader pass for the draw calls that follow.
            return true;
        }
    }

    /// Shader.Find gives one shader per name; the global properties are kept by name.
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> s_globals = new Dictionary<string, object>();

        Shader()
        {
        }

        public static Shader Find(string name)
        {
            Shader s;
            // Any name gets a shader, which is made on first request and cached, unlike Unity,
            // where Shader.Find returns null for a name that no available shader has.
            if (!s_shaders.TryGetValue(name, out s))
            {
                s = new Shader();
                s.name = name;
                s_shaders[name] = s;
            }
            return s;
        }

        public bool isSupported
        {
            // Always true, unlike Unity, which reports whether the shader can run on the current
            // graphics hardware.
            get { return true; }
        }

        public static void SetGlobalColor(string propertyName, Color color) { s_globals[propertyName] = color; }
        public static void SetGlobalVector(string propertyName, Vector4 vec) { s_globals[propertyName] = vec; }
        public static void SetGlobalFloat(string propertyName, float value) { s_globals[propertyName] = value; }
        public static void SetGlobalTexture(string propertyName, Texture tex) { s_globals[propertyName] = tex; }

        public static Color GetGlobalColor(string propertyName)
        {
            object v;
            return s_globals.TryGetValue(propertyName, out v) && v is Color ? (Color)v : default(Color);
        }

        public static Vector4 GetGlobalVector(string propertyName)
        {
            object v;
            return s_globals.TryGetValue(propertyName, out v) && v is Vector4 ? (Vector4)v : Vector4.zero;
        }
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public int cullingMask = -1;
        public LightShadows shadows;
    }

    public enum FogMode
    {
        Linear = 1,
        Exponential = 2,
        ExponentialSquared = 3
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity = 0.01f;
        public static FogMode fogMode = FogMode.ExponentialSquared;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox;
        public static float haloStrength = 0.5f;
        public static float flareStrength = 1f;
    }

    public class RenderTexture : Texture
    {
        bool m_created;

        public RenderTexture(int width, int height, int depth)
        {
            m_width = width;
            m_height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        public bool Create()
        {
            // Only sets the flag read by IsCreated and allocates nothing, unlike Unity, which
            // creates the texture on the graphics device.
            m_created = true;
            return true;
        }

        public void Release()
        {
            m_created = false;
        }

        public bool IsCreated()
        {
            return m_created;
        }
    }

    /// Drawing calls do nothing.
    public static class Graphics
    {
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        /// <summary>
        /// Leaves dest unchanged, unlike Unity, which copies source into dest through a shader.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }
    }

    public class GUIText : Behaviour
    {
        public string text = string.Empty;
        public Material material;
        public Vector2 pixelOffset;
    }
}
