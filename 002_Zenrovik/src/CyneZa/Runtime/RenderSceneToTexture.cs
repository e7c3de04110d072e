/*
 * Renders a camera's view through the shared CustomRenderContext.Current. The constructor sets the
 * camera and renders the scene into the given texture. Dispose calls RenderTextureEnd, so the
 * object belongs in a using block. RenderCamera and RenderTexture read whatever the current
 * context holds at the time of the call. The static helpers return the first format in a
 * preference list that the system supports, falling back to RenderTextureFormat.Default or
 * TextureFormat.RGB24.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Scene 전체를 렌더링 하여 Texture에 저장한다.
    /// </summary>
    public class RenderSceneToTexture : IDisposable
    {
        internal Camera RenderCamera => CustomRenderContext.Current.RenderCamera;
        internal RenderTexture RenderTexture => CustomRenderContext.Current.RenderTexture;

        public RenderSceneToTexture( Camera camera, RenderTexture renderTexture )
        {
            CustomRenderContext.Current.SetCamera( camera );

            // The camera has to be set on the context before the scene render uses it.
            CustomRenderContext.Current.RenderScene( renderTexture );
        }

        void IDisposable.Dispose()
        {
            CustomRenderContext.Current.RenderTextureEnd();
        }

        /// <summary>
        /// Example: given {ARGBHalf, ARGB32} on a system without ARGBHalf, the result is ARGB32; an
        /// empty array returns Default.
        /// </summary>
        public static RenderTextureFormat GetSupportRenderTextureFormat( RenderTextureFormat[] formatLists )
        {
            foreach ( RenderTextureFormat format in formatLists )
            {
                // 현재 시스템에서 해당 포멧을 지원하는지 체크
                if ( SystemInfo.SupportsRenderTextureFormat( format ) == true )
                {
                    return format;
                }
            }

            return RenderTextureFormat.Default;
        }

        /// <summary>
        /// The list order is the preference order; if nothing matches, or the array is empty, RGB24
        /// is returned.
        /// </summary>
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
    }
}
