// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader: shader properties stored by name, so a getter returns what its setter stored.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // The property store shared by Material and MaterialPropertyBlock.
    internal sealed class ShaderProperties
    {
        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        internal int Count
        {
            get { return mValues.Count; }
        }

        internal void Set(string name, object value)
        {
            if (name != null)
            {
                mValues[name] = value;
            }
        }

        internal T Get<T>(string name, T fallback)
        {
            if (name != null && mValues.TryGetValue(name, out object value) && value is T t)
            {
                return t;
            }
            return fallback;
        }

        internal bool Has(string name)
        {
            return name != null && mValues.ContainsKey(name);
        }

        internal void Clear()
        {
            mValues.Clear();
        }

        internal void CopyFrom(ShaderProperties other)
        {
            foreach (KeyValuePair<string, object> pair in other.mValues)
            {
                mValues[pair.Key] = pair.Value;
            }
        }

        internal float GetFloat(string name)
        {
            object value;
            if (name == null || !mValues.TryGetValue(name, out value))
            {
                return 0f;
            }
            return value is int i ? i : value is float f ? f : 0f;
        }

        internal int GetInt(string name)
        {
            object value;
            if (name == null || !mValues.TryGetValue(name, out value))
            {
                return 0;
            }
            return value is int i ? i : value is float f ? (int)f : 0;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> sPropertyIds = new Dictionary<string, int>();
        private static readonly List<string> sPropertyNames = new List<string>();
        private int mMaximumLOD = 600;

        internal Shader()
        {
        }

        internal static Shader Default
        {
            get { return Find("Standard"); }
        }

        public int maximumLOD
        {
            get { return mMaximumLOD; }
            set { mMaximumLOD = value; }
        }

        public bool isSupported
        {
            get { return true; }
        }

        // A headless player has every shader built in: Find makes one shader per name and keeps it.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (!sShaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader();
                shader.name = name;
                sShaders[name] = shader;
            }
            return shader;
        }

        public static int PropertyToID(string name)
        {
            name ??= "";
            if (!sPropertyIds.TryGetValue(name, out int id))
            {
                id = sPropertyNames.Count;
                sPropertyIds[name] = id;
                sPropertyNames.Add(name);
            }
            return id;
        }

        internal static string NameOfId(int id)
        {
            return id >= 0 && id < sPropertyNames.Count ? sPropertyNames[id] : null;
        }
    }

    public class Material : Object
    {
        private Shader mShader;
        private int mRenderQueue = -1;
        [NonSerialized]
        private ShaderProperties mProperties;
        [NonSerialized]
        private HashSet<string> mKeywords;

        public Material(Shader shader)
        {
            mShader = shader;
            name = "";
        }

        public Material(Material source)
        {
            if ((object)source == null)
            {
                return;
            }
            mShader = source.mShader;
            mRenderQueue = source.mRenderQueue;
            name = source.name;
            CopyPropertiesFromMaterial(source);
            if (source.mKeywords != null)
            {
                mKeywords = new HashSet<string>(source.mKeywords);
            }
        }

        private ShaderProperties Properties
        {
            get { return mProperties ??= new ShaderProperties(); }
        }

        private HashSet<string> Keywords
        {
            get { return mKeywords ??= new HashSet<string>(); }
        }

        public Shader shader
        {
            get { return mShader != null ? mShader : Shader.Default; }
            set { mShader = value; }
        }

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
            get { return Properties.Get("_MainTex_ST_Offset", Vector2.zero); }
            set { Properties.Set("_MainTex_ST_Offset", value); }
        }

        public Vector2 mainTextureScale
        {
            get { return Properties.Get("_MainTex_ST_Scale", Vector2.one); }
            set { Properties.Set("_MainTex_ST_Scale", value); }
        }

        public int renderQueue
        {
            get { return mRenderQueue; }
            set { mRenderQueue = value; }
        }

        public string[] shaderKeywords
        {
            get { return new List<string>(Keywords).ToArray(); }
            set { mKeywords = value != null ? new HashSet<string>(value) : null; }
        }

        public bool HasProperty(string name)
        {
            return Properties.Has(name);
        }

        public bool HasProperty(int nameID)
        {
            return Properties.Has(Shader.NameOfId(nameID));
        }

        public void SetFloat(string name, float value)
        {
            Properties.Set(name, value);
        }

        public void SetFloat(int nameID, float value)
        {
            Properties.Set(Shader.NameOfId(nameID), value);
        }

        public float GetFloat(string name)
        {
            return Properties.GetFloat(name);
        }

        public float GetFloat(int nameID)
        {
            return Properties.GetFloat(Shader.NameOfId(nameID));
        }

        public void SetInt(string name, int value)
        {
            Properties.Set(name, value);
        }

        public void SetInt(int nameID, int value)
        {
            Properties.Set(Shader.NameOfId(nameID), value);
        }

        public int GetInt(string name)
        {
            return Properties.GetInt(name);
        }

        public int GetInt(int nameID)
        {
            return Properties.GetInt(Shader.NameOfId(nameID));
        }

        public void SetColor(string name, Color value)
        {
            Properties.Set(name, value);
        }

        public void SetColor(int nameID, Color value)
        {
            Properties.Set(Shader.NameOfId(nameID), value);
        }

        public Color GetColor(string name)
        {
            return Properties.Get(name, Color.white);
        }

        public Color GetColor(int nameID)
        {
            return GetColor(Shader.NameOfId(nameID));
        }

        public void SetVector(string name, Vector4 value)
        {
            Properties.Set(name, value);
        }

        public Vector4 GetVector(string name)
        {
            return Properties.Get(name, Vector4.zero);
        }

        public void SetTexture(string name, Texture value)
        {
            Properties.Set(name, value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            Properties.Set(Shader.NameOfId(nameID), value);
        }

        public Texture GetTexture(string name)
        {
            return Properties.Get<Texture>(name, null);
        }

        public Texture GetTexture(int nameID)
        {
            return GetTexture(Shader.NameOfId(nameID));
        }

        public void EnableKeyword(string keyword)
        {
            Keywords.Add(keyword);
        }

        public void DisableKeyword(string keyword)
        {
            Keywords.Remove(keyword);
        }

        public bool IsKeywordEnabled(string keyword)
        {
            return keyword != null && Keywords.Contains(keyword);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if ((object)mat != null && mat.mProperties != null)
            {
                Properties.CopyFrom(mat.mProperties);
            }
        }
    }

    public sealed class MaterialPropertyBlock
    {
        [NonSerialized]
        private ShaderProperties mProperties;

        private ShaderProperties Properties
        {
            get { return mProperties ??= new ShaderProperties(); }
        }

        public bool isEmpty
        {
            get { return mProperties == null || mProperties.Count == 0; }
        }

        public void Clear()
        {
            mProperties?.Clear();
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            if (other.mProperties != null)
            {
                Properties.CopyFrom(other.mProperties);
            }
        }

        public void SetFloat(string name, float value)
        {
            Properties.Set(name, value);
        }

        public void SetFloat(int nameID, float value)
        {
            Properties.Set(Shader.NameOfId(nameID), value);
        }

        public float GetFloat(string name)
        {
            return Properties.GetFloat(name);
        }

        public void SetInt(string name, int value)
        {
            Properties.Set(name, value);
        }

        public int GetInt(string name)
        {
            return Properties.GetInt(name);
        }

        public void SetColor(string name, Color value)
        {
            Properties.Set(name, value);
        }

        public void SetColor(int nameID, Color value)
        {
            Properties.Set(Shader.NameOfId(nameID), value);
        }

        public Color GetColor(string name)
        {
            return Properties.Get(name, Color.clear);
        }

        public void SetVector(string name, Vector4 value)
        {
            Properties.Set(name, value);
        }

        public Vector4 GetVector(string name)
        {
            return Properties.Get(name, Vector4.zero);
        }

        public void SetTexture(string name, Texture value)
        {
            Properties.Set(name, value);
        }

        public Texture GetTexture(string name)
        {
            return Properties.Get<Texture>(name, null);
        }
    }
}
