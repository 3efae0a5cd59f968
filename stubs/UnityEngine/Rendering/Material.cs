// Stand-in for the engine (UnityEngine): Material (property values by name) and Shader (found by name).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly List<string> s_Names = new List<string>();

        private Shader(string name) { this.name = name; }

        // Every shader name is known to the stand-in: the same object comes back for the same name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader shader;
            // Unity's Shader.Find returns null for a name it has no shader for; here a new shader
            // is made and kept, so no lookup fails.
            if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
            {
                shader = new Shader(name);
                s_Shaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_Ids.TryGetValue(name, out id))
            {
                id = s_Names.Count;
                s_Ids[name] = id;
                s_Names.Add(name);
            }
            return id;
        }

        internal static string IDToProperty(int id) { return s_Names[id]; }
    }

    public class Material : Object
    {
        // Values by kind and property name, in lists so that Object.Instantiate copies them.
        private Shader m_Shader;
        private List<string> m_Keys = new List<string>();
        private List<object> m_Values = new List<object>();
        private List<string> m_Keywords = new List<string>();
        /// <summary>
        /// The getter gives -1 until a queue is set, while Unity's gives the shader's queue for a
        /// material without a queue of its own.
        /// </summary>
        private int m_RenderQueue = -1;

        private Material() { }

        public Material(Shader shader)
        {
            m_Shader = shader;
            name = "";
        }

        // A copy of every value of the source.
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

        public int renderQueue { get { return m_RenderQueue; } set { m_RenderQueue = value; } }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Keys = new List<string>(mat.m_Keys);
            m_Values = new List<object>(mat.m_Values);
            m_Keywords = new List<string>(mat.m_Keywords);
            m_RenderQueue = mat.m_RenderQueue;
        }

        /// <summary>
        /// Each kind has its own key, so SetInt and SetFloat on one name keep two separate values
        /// here; in Unity SetInt stores a float, which GetFloat then reads.
        /// </summary>
        private void Set(string kind, string name, object value)
        {
            string key = kind + ":" + name;
            int i = m_Keys.IndexOf(key);
            if (i >= 0) m_Values[i] = value;
            else { m_Keys.Add(key); m_Values.Add(value); }
        }

        private T Get<T>(string kind, string name, T fallback)
        {
            int i = m_Keys.IndexOf(kind + ":" + name);
            return i >= 0 ? (T)m_Values[i] : fallback;
        }

        private const string FloatKind = "f", IntKind = "i", ColorKind = "c", VectorKind = "v", TextureKind = "t", OffsetKind = "o", ScaleKind = "s";

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        // A property "exists" once a value was given to it (the stand-in has no shader sources to read them from).
        public bool HasProperty(string name)
        {
            foreach (string kind in new[] { FloatKind, IntKind, ColorKind, VectorKind, TextureKind })
                if (m_Keys.Contains(kind + ":" + name)) return true;
            return false;
        }
        public bool HasProperty(int nameID) { return HasProperty(Shader.IDToProperty(nameID)); }

        public void SetFloat(string name, float value) { Set(FloatKind, name, value); }
        public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToProperty(nameID), value); }
        public float GetFloat(string name) { return Get(FloatKind, name, 0f); }
        public float GetFloat(int nameID) { return GetFloat(Shader.IDToProperty(nameID)); }

        public void SetInt(string name, int value) { Set(IntKind, name, value); }
        public void SetInt(int nameID, int value) { SetInt(Shader.IDToProperty(nameID), value); }
        public int GetInt(string name) { return Get(IntKind, name, 0); }
        public int GetInt(int nameID) { return GetInt(Shader.IDToProperty(nameID)); }

        public void SetColor(string name, Color value) { Set(ColorKind, name, value); }
        public void SetColor(int nameID, Color value) { SetColor(Shader.IDToProperty(nameID), value); }
        public Color GetColor(string name) { return Get(ColorKind, name, name == "_Color" ? Color.white : Color.clear); }
        public Color GetColor(int nameID) { return GetColor(Shader.IDToProperty(nameID)); }

        public void SetVector(string name, Vector4 value) { Set(VectorKind, name, value); }
        public void SetVector(int nameID, Vector4 value) { SetVector(Shader.IDToProperty(nameID), value); }
        public Vector4 GetVector(string name) { return Get(VectorKind, name, Vector4.zero); }
        public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToProperty(nameID)); }

        public void SetTexture(string name, Texture value) { Set(TextureKind, name, value); }
        public void SetTexture(int nameID, Texture value) { SetTexture(Shader.IDToProperty(nameID), value); }
        public Texture GetTexture(string name) { return Get<Texture>(TextureKind, name, null); }
        public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToProperty(nameID)); }

        public void SetTextureOffset(string name, Vector2 value) { Set(OffsetKind, name, value); }
        public Vector2 GetTextureOffset(string name) { return Get(OffsetKind, name, Vector2.zero); }
        public void SetTextureScale(string name, Vector2 value) { Set(ScaleKind, name, value); }
        public Vector2 GetTextureScale(string name) { return Get(ScaleKind, name, Vector2.one); }

        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }
        public string[] shaderKeywords
        {
            get { return m_Keywords.ToArray(); }
            set { m_Keywords = value != null ? new List<string>(value) : new List<string>(); }
        }
    }
}
