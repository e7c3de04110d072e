/*
 * The rest of the stand-in for Unity's Material that the modeller uses: the shader it was made
 * with, and the textures, colours, vectors and arrays that code sets, kept by name. SetPass has
 * nothing to draw with and reports the pass as ready.
 */
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Material
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        public Vector2 mainTextureScale
        {
            get => Get("_MainTex_ST_scale", Vector2.one);
            set => SetTextureScale("_MainTex", value);
        }

        public Vector2 mainTextureOffset
        {
            get => Get("_MainTex_ST_offset", Vector2.zero);
            set => properties["_MainTex_ST_offset"] = value;
        }

        public float GetFloat(string name) => values.TryGetValue(name, out float value) ? value : 0f;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTextureScale(string name, Vector2 value) => properties[name + "_ST_scale"] = value;
        public void SetFloatArray(string name, float[] values) => properties[name] = values.ToArray();
        public void SetColorArray(string name, Color[] values) => properties[name] = values.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => properties[name] = values.ToArray();

        /// <summary>
        /// Unity asks whether the shader declares the name; here only names that code has already
        /// set count.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(name) || values.ContainsKey(name);

        /// <summary>
        /// Only names set to a Texture are listed, not all of the shader's texture properties as in
        /// Unity.
        /// </summary>
        public string[] GetTexturePropertyNames() => properties.Where(p => p.Value is Texture).Select(p => p.Key).ToArray();

        public bool SetPass(int pass) => true;
        public string GetPassName(int pass) => pass == 0 ? "FORWARD" : string.Empty;
        public bool GetShaderPassEnabled(string passName) => true;

        private T Get<T>(string name, T fallback) => properties.TryGetValue(name, out var value) && value is T t ? t : fallback;
    }
}
