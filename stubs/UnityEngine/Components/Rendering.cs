/* Stand-in for Unity's renderers and materials: the colour, properties, keywords and render queue that code sets are
 * kept; nothing is drawn. */
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        /// <summary>
        /// This is a field of its own, so SetColor("_Color", …) leaves it unchanged, unlike Unity,
        /// where color reads and writes "_Color".
        /// </summary>
        public Color color = Color.white;
        /// <summary>
        /// This is fixed at 2000 whatever the shader, whereas Unity reports the shader's queue
        /// until one is set.
        /// </summary>
        public int renderQueue = 2000;
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        readonly HashSet<string> keywords = new HashSet<string>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            renderQueue = source.renderQueue;
            values = new Dictionary<string, float>(source.values);
            keywords = new HashSet<string>(source.keywords);
            shader = source.shader;
            properties = new Dictionary<string, object>(source.properties);
        }

        public void SetFloat(string name, float value) { values[name] = value; }
        public void SetInt(string name, int value) { values[name] = value; }
        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }
    }

    public partial class Renderer : Component
    {
        public Material sharedMaterial;
        bool own;

        /// <summary>This renderer's own copy of its material, made on first use as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!own && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    own = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                own = false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Sprite : Object
    {
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
    }

    public class CanvasGroup : Component
    {
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}
