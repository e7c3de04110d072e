/*
 * Two disposable helpers for rendering into textures. RenderMeshHolder records
 * RenderTexture.active, can switch it to another texture, and restores the recorded texture on
 * Dispose. RenderTextureCustomShader renders one mesh through CustomRenderContext.Current with a
 * given material, shader and shader tag. Its target is either a texture the context supplies for a
 * requested format or one the caller passes in, and Dispose ends the render with RenderTextureEnd.
 * Its static helpers pick a supported format; the render-texture helper also requires blending
 * support.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RenderMeshHolder : System.IDisposable
    {
        RenderTexture holdTexture;

        public RenderMeshHolder()
        {
            // Only records the active texture, so Dispose restores whatever was active when the
            // holder was created.
            holdTexture = RenderTexture.active;
        }

        public RenderMeshHolder(RenderTexture setActive)
        {
            holdTexture = RenderTexture.active;
            // The previous target is captured before the switch, so nested holders restore in
            // reverse order when disposed in reverse order.
            RenderTexture.active = setActive;
        }

        void System.IDisposable.Dispose()
        {
            RenderTexture.active = holdTexture;
        }
    }

    /// <summary>
    /// 3D 메시를 렌더링 하여 2D Texture에 저장한다.
    /// </summary>
    public class RenderTextureCustomShader : System.IDisposable
    {
        internal Camera RenderCamera => CustomRenderContext.Current.RenderCamera;
        internal RenderTexture RenderTexture => CustomRenderContext.Current.RenderTexture;

        /// <summary>
        /// Only ARGB32, ARGBFloat and R8 are mapped; every other format maps to
        /// GraphicsFormat.None.
        /// </summary>
        static UnityEngine.Experimental.Rendering.GraphicsFormat GetRenderTextureToGraphicsFormat(RenderTextureFormat format)
        {
            switch (format)
            {
                case RenderTextureFormat.ARGB32: return UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_SRGB;
                case RenderTextureFormat.ARGBFloat: return UnityEngine.Experimental.Rendering.GraphicsFormat.R32G32B32A32_SFloat;
                case RenderTextureFormat.R8: return UnityEngine.Experimental.Rendering.GraphicsFormat.R8_UNorm;
                default: return UnityEngine.Experimental.Rendering.GraphicsFormat.None;
            }
        }

        /// <summary>
        /// Unlike the helper in RenderSceneToTexture, a format must also pass the Blend usage
        /// check. If none qualifies, the first entry is returned, so the array must not be empty.
        /// </summary>
        public static RenderTextureFormat GetSupportRenderTextureFormat(RenderTextureFormat[] formatLists)
        {
            foreach ( RenderTextureFormat format in formatLists )
            {
                // 현재 시스템에서 해당 포멧을 지원하는지 체크
                if ( SystemInfo.SupportsRenderTextureFormat( format ) == true )
                {
                    if ( SystemInfo.IsFormatSupported( GetRenderTextureToGraphicsFormat( format ),
                                                       UnityEngine.Experimental.Rendering.FormatUsage.Blend ) == false )
                        continue;

                    return format;
                }
            }

            return formatLists[ 0 ];
        }


        public static TextureFormat GetSupportTextureFormat( TextureFormat[] formatLists )
        {
            foreach ( TextureFormat format in formatLists )
            {
                // 현재 시스템에서 해당 포멧을 지원하는지 체크
                if ( SystemInfo.SupportsTextureFormat( format ) == true )
                {
                    return format;
                }
            }

            return TextureFormat.RGB24;
        }


        public RenderTextureCustomShader( Camera            camera, Mesh          mesh,   Transform transform, Material material, Shader shader,
                                          string            shaderTag, RenderTextureFormat renderTextureFormat, bool  temporaryRenderTexture,
                                          bool              backfaceSelect )
        {
            CustomRenderContext.Current.SetCamera( camera );

            // The context supplies the target texture for the requested format;
            // temporaryRenderTexture is passed through to decide how it is obtained.
            RenderTexture renderTexture = CustomRenderContext.Current.SetTemporaryRenderTexture( renderTextureFormat, temporaryRenderTexture );

            // backfaceSelect sets _CullMode to 0 and otherwise 2, writing only when the value
            // differs. The change is made on the material itself and remains after the render.
            if ( material.GetFloat( "_CullMode" ) != 0.0f && backfaceSelect == true )
                material.SetFloat( "_CullMode", 0.0f );
            else if ( material.GetFloat( "_CullMode" ) != 2.0f && backfaceSelect == false )
                material.SetFloat( "_CullMode", 2.0f );

            CustomRenderContext.Current.RenderMesh( mesh, transform, material, shader, shaderTag, renderTexture );
        }

        /// <summary>
        /// This overload renders into the caller's texture and leaves the material's _CullMode as
        /// it is.
        /// </summary>
        public RenderTextureCustomShader( Camera camera, Mesh mesh, Transform transform, Material material, Shader shader, string shaderTag, RenderTexture renderTexture )
        {
            CustomRenderContext.Current.SetCamera( camera );

            CustomRenderContext.Current.RenderMesh( mesh, transform, material, shader, shaderTag, renderTexture );
        }


        /// <summary>
        /// Ends the context's render; without Dispose, RenderTextureEnd is never called for this
        /// render.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            CustomRenderContext.Current.RenderTextureEnd();
        }
    }
}
