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
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> sShaders = new Dictionary<string, Shader>();

        internal Shader()
        {
        }

        internal static Shader Default
        {
            get { return Find("Standard"); }
        }

        // A headless player has every shader built in: Find makes one shader per name and keeps it.
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            // Unity returns null for a name that matches no shader, so code that checks Find's
            // result for null never sees a missing shader here.
            if (!sShaders.TryGetValue(name, out Shader shader))
            {
                shader = new Shader();
                shader.name = name;
                sShaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object
    {
        private Shader mShader;
        [NonSerialized]
        private ShaderProperties mProperties;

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
            name = source.name;
            if (source.mProperties != null)
            {
                Properties.CopyFrom(source.mProperties);
            }
        }

        private ShaderProperties Properties
        {
            get { return mProperties ??= new ShaderProperties(); }
        }

        public Shader shader
        {
            get { return mShader != null ? mShader : Shader.Default; }
            set { mShader = value; }
        }

        public Color color
        {
            get { return Properties.Get("_Color", Color.white); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return Properties.Get<Texture>("_MainTex", null); }
            set { SetTexture("_MainTex", value); }
        }

        public void SetFloat(string name, float value)
        {
            Properties.Set(name, value);
        }

        public void SetInt(string name, int value)
        {
            Properties.Set(name, value);
        }

        public void SetColor(string name, Color value)
        {
            Properties.Set(name, value);
        }

        public void SetTexture(string name, Texture value)
        {
            Properties.Set(name, value);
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

        public void SetColor(string name, Color value)
        {
            Properties.Set(name, value);
        }
    }
}
