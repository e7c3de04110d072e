/*
 * Owns a Mesh for editor overlays and the bookkeeping kept beside it: a build version, a highlight
 * ID, a selection version and two checks that start at int.MaxValue.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    public class EditorMesh
    {
        public Mesh               editorMesh = new Mesh();

        public EdBuildVersion     edBuildVersion;
        public int                HighlightID = -1;
        public int                SelectionVersion;
        public int                EditorMeshCheckSelectedMaterial = int.MaxValue;
        public int                EditorMeshCheckUVChannelFilter  = int.MaxValue;
        /// <summary>
        /// Writes the cull and depth-test values into the material itself, so they persist for
        /// later users of the same material. The mesh is drawn immediately, and only when pass 0
        /// can be set.
        /// </summary>
        public void DrawMesh(Matrix4x4 transformMatrix, Material material, CompareFunction depthTest = CompareFunction.LessEqual, CullMode cullMode = CullMode.Back)
        {
            material.SetInt("_CullMode", (int)cullMode);
            material.SetInt("_ZTest", (int)depthTest);
            if (material.SetPass(0))
            {
                Graphics.DrawMeshNow(editorMesh, transformMatrix);
            }
        }

        internal void ResetSelectVersion()
        {
            SelectionVersion = -1;
        }
    }
}
