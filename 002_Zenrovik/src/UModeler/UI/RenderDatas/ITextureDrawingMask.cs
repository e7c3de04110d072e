/*
 * Tests a point, with an optional alpha, against a drawing mask.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    public interface ITextureDrawingMask
    {
        bool Test(double x, double y, double? a);
    }
}
