/* Stand-in for UnityEngine.Rendering.RenderPipelineAsset: the asset that selects a render pipeline. */
namespace UnityEngine.Rendering
{
    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }
}
