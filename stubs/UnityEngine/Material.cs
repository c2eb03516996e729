// Stands in for the Unity engine: Material, Shader and MaterialPropertyBlock. They keep the properties that
// the code sets (colours, floats, vectors, textures and their scale/offset) and render nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Material, Shader and MaterialPropertyBlock. Values are kept in dictionaries
    /// keyed by property name, and property IDs map back to names through Shader's list. Nothing is
    /// ever rendered.
    /// </summary>
    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = (object)shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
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

        T Get<T>(string key, T fallback)
        {
            object value;
            return properties.TryGetValue(key, out value) && value is T ? (T)value : fallback;
        }

        public void SetColor(string propertyName, Color color) { properties[propertyName] = color; }
        public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
        public void SetFloat(string propertyName, float value) { properties[propertyName] = value; }
        public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
        public void SetVector(string propertyName, Vector4 vector) { properties[propertyName] = vector; }
        public void SetTexture(string propertyName, Texture texture) { properties[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
        public void SetTextureScale(string propertyName, Vector2 scale) { properties[propertyName + "_ST.scale"] = scale; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { properties[propertyName + "_ST.offset"] = offset; }

        internal override Object CloneAsset()
        {
            return new Material(this);
        }
    }

    public sealed class Shader : Object
    {
        static readonly List<string> propertyNames = new List<string>();

        Shader(string name)
        {
            this.name = name;
        }

        // There are no shader files: every name finds a shader that draws nothing.
        public static Shader Find(string name)
        {
            return new Shader(name);
        }

        public static int PropertyToID(string name)
        {
            lock (propertyNames)
            {
                int i = propertyNames.IndexOf(name);
                if (i < 0)
                {
                    propertyNames.Add(name);
                    i = propertyNames.Count - 1;
                }
                return i;
            }
        }

        internal static string IdToName(int id)
        {
            lock (propertyNames)
                return id >= 0 && id < propertyNames.Count ? propertyNames[id] : "#" + id;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(int nameID, float value)
        {
            floats[Shader.IdToName(nameID)] = value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            floats.Clear();
            if (other == null)
                return;
            foreach (KeyValuePair<string, float> p in other.floats)
                floats[p.Key] = p.Value;
        }
    }
}
