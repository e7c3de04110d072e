/*
 * The rest of the stand-in for Unity's Renderer that the modeller uses: whether it draws, one
 * material a submesh (sharedMaterials, with sharedMaterial the first) and the sorting order.
 */
using System;

namespace UnityEngine
{
    public partial class Renderer
    {
        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material[] sharedMaterials
        {
            get
            {
                if (m_Materials == null)
                    return sharedMaterial != null ? new[] { sharedMaterial } : new Material[0];
                var copy = (Material[])m_Materials.Clone();
                if (copy.Length > 0)
                    copy[0] = sharedMaterial;
                return copy;
            }
            set
            {
                m_Materials = value == null ? null : (Material[])value.Clone();
                sharedMaterial = value != null && value.Length > 0 ? value[0] : null;
            }
        }

        /// <summary>The renderer's own copies of its materials, as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                var copies = Array.ConvertAll(sharedMaterials, m => m == null ? null : new Material(m));
                sharedMaterials = copies;
                return copies;
            }
            set => sharedMaterials = value;
        }

        private Material[] m_Materials;
    }
}
