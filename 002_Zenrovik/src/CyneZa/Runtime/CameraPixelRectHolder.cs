/*
 * Saves the current camera's pixel-rect y and height, then stretches the rect down to y = 0 while
 * keeping its top edge in place (y 20, height 300 becomes y 0, height 320). Dispose puts the saved
 * y and height back, so the change can be scoped with a using block.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CameraPixelRectHolder : IDisposable
    {
        private float pixelY;
        private float pixelHeight;

        public CameraPixelRectHolder()
        {
            pixelY = Camera.current.pixelRect.y;
            pixelHeight = Camera.current.pixelRect.height;
            Camera.current.pixelRect = new Rect(
                Camera.current.pixelRect.x, 0.0f, Camera.current.pixelRect.width, Camera.current.pixelRect.height + pixelY);
        }

        public void Dispose()
        {
            // Only y and height are restored; x and width are read back from the camera as they
            // are at disposal time.
            Camera.current.pixelRect = new Rect(
                Camera.current.pixelRect.x, pixelY, Camera.current.pixelRect.width, pixelHeight);
        }
    }
}
