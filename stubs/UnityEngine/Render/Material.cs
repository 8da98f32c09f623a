// Stand-in for the Unity engine (UnityEngine): Material and Shader. A material is its named property
// tables (colours, floats, textures, texture scales); nothing is drawn. LoadFromFile reads the plain
// form of a Unity .mat file: m_Name and the "- _Prop: value" entries under m_Colors/m_Floats.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// This always gives a new Shader carrying the name and never null, unlike Unity, which
        /// gives null for a name it cannot find; two calls with the same name give separate objects
        /// that do not compare equal.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        internal override Object InstantiateCopy() => new Material(this);

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public void SetColor(string propertyName, Color value) => colors[propertyName] = value;
        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : default;
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        public float GetFloat(string propertyName) => floats.TryGetValue(propertyName, out float f) ? f : 0f;
        public void SetTexture(string propertyName, Texture value) => textures[propertyName] = value;
        public Texture GetTexture(string propertyName) => textures.TryGetValue(propertyName, out Texture t) ? t : null;
        public void SetTextureScale(string propertyName, Vector2 scale) => scales[propertyName] = scale;
        public Vector2 GetTextureScale(string propertyName) => scales.TryGetValue(propertyName, out Vector2 s) ? s : new Vector2(1, 1);

        // Lines read: "m_Name: X" and "- _Prop: {r: 1, g: 1, b: 1, a: 1}" (a colour)
        // or "- _Prop: 0.5" (a float); everything else is skipped.
        internal static Material LoadFromFile(string path)
        {
            var m = new Material((Shader)null) { name = Path.GetFileNameWithoutExtension(path) };
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int colon = line.IndexOf(':');
                if (colon < 0) continue;
                string key = line.Substring(0, colon).Trim(), value = line.Substring(colon + 1).Trim();
                if (key == "m_Name") m.name = value;
                else if (key.StartsWith("- ") && value.Length > 0)
                {
                    key = key.Substring(2).Trim();
                    if (value.StartsWith("{"))
                    {
                        var f = Fields(value);
                        if (f.ContainsKey("r"))
                            m.colors[key] = new Color(Num(f["r"]), Num(f["g"]), Num(f["b"]), f.ContainsKey("a") ? Num(f["a"]) : 1f);
                    }
                    else if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v)) m.floats[key] = v;
                }
            }
            return m;
        }

        // "{r: 1, g: 0.5}" -> {r=1, g=0.5}
        static Dictionary<string, string> Fields(string value)
        {
            var result = new Dictionary<string, string>();
            foreach (string part in value.Trim('{', '}').Split(','))
            {
                int colon = part.IndexOf(':');
                if (colon > 0) result[part.Substring(0, colon).Trim()] = part.Substring(colon + 1).Trim();
            }
            return result;
        }

        static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
