using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Must update the mesh and redraw the SceneView.
    /// </summary>
    public sealed class AffectsSceneViewAttribute : ScopeAffectionAttribute
    {
        public const string SceneView = "SceneView";

        public AffectsSceneViewAttribute() : base(SceneView) { }
    }
}
