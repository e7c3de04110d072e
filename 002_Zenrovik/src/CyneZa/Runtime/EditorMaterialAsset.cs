/*
 * Enumerates editor material kinds and numbered passes. The passes run consecutively from
 * PaintBrush = 0 to NormalBake = 17, so inserting a name mid-list renumbers every later pass.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public enum MaterialType
    {
        Material,
        /// <summary>
        /// Regular is an alias of Material, value 0.
        /// </summary>
        Regular = Material,
        Preview,
        TextureColor,
        TextureSingleChannel,
        UV,
    }

    public enum EditorMaterialPass
    {
        PaintBrush = 0,
        DecalPaint,
        LayerComposite,
        CopyValue,
        TextureComposite,
        Clear,
        ThumbnailBackground,
        BitMaskFillRect,
        UVEdgeLine,
        Duplicate,
        ClearWithAlpha,
        SolidColorMasking,
        DilationPixel,
        ApplyDilation,
        Masking,
        TextureOverlay,
        PaintBrushArray,
        NormalBake,
    }
}
