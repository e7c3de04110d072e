/*
 * Optional custom renderer: an enable flag, a camera setup that returns a bool, and rendering by
 * shader tag.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public interface IRenderTextureRenderer
    {
        bool EnableCustomRenderer { get; }
        bool SetCamera(GameObject renderCameraGameObject, GameObject cameraSourceGameObject);
        void Render(string shaderTag);
    }
}
