/*
 * Declares the contract a mesh builder fills in: writing picking and renderable Unity meshes from
 * an EdMesh, and tracking or resetting the build version of the renderable output.
 */
using Zenrovik.UModeler;
using Zenrovik.UModeler.UI;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class UMXBuilder
    {
        public abstract void BuildVersionReset();
        public abstract void WritePickingMesh(EdMesh edMesh, Mesh mesh);
        public abstract void WriteRenderableMesh(EdMesh edMesh, RenderableMesh renderableMesh);
        public abstract void WriteRenderableMeshOptimizer(EdMesh edMesh, RenderableMesh renderableMesh);
        public abstract EdBuildVersion RenderableMeshVersion { get; }
    }
}
