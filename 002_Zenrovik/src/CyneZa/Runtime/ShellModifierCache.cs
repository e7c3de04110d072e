/*
 * Holds shell modifier parameters, with -1 marking unset values, plus the source mesh, shell
 * vertices and editor meshes. Build draws a shell mesh's edges through editorMeshes, which must be
 * set first.
 */
using UnityEngine;
using MessagePack;
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime
{
    public class ShellModifierCache
    {
        // cache
        public float outerAmount = -1f;
        public float innerAmount = -1f;
        public int borderCount = 0;
        public int segments = -1;

        public EdMesh edMesh;
        internal ShellVertex[] shellVertices = null;
        public EditorMeshes editorMeshes;

        ~ShellModifierCache()
        {
            // The finalizer only resets fields through Destroy.
            Destroy();
        }

        public void Destroy()
        {
            this.outerAmount = -1f;
            this.innerAmount = -1f;
            this.segments = -1;
            this.borderCount = 0;
            this.edMesh = null;
            this.shellVertices = null;
            this.editorMeshes = null;
        }

        public void Build(EdMesh shellMesh)
        {
            this.editorMeshes.SetMode(EditorMeshes.DrawMode.Edge, EditorMeshes.DrawMode.None);
            this.editorMeshes.Build(shellMesh, null);
        }
    }

}
