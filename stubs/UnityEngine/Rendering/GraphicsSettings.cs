/*
 * Stand-in for UnityEngine.Rendering.GraphicsSettings: which render pipeline is in use. Here it
 * is always the built-in one (no pipeline asset).
 */
namespace UnityEngine.Rendering
{
    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset currentRenderPipeline => renderPipelineAsset;
    }
}
