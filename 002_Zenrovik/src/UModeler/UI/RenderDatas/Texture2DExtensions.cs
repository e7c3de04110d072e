/*
 * Fills every pixel of a texture with one colour by calling SetPixel on each one; it does not call
 * Apply, so callers must upload the change themselves.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI.RenderDatas {
    public static class Texture2DExtensions {
        public static void Clear(this Texture2D texture, Color color) {
            int imageWidth = texture.width;
            int imageHeight = texture.height;

            for (int y = 0; y < imageHeight; y++) {
                for (int x = 0; x < imageWidth; x++) {
                    texture.SetPixel(x, y, color);
                }
            }
        }
    }
}
