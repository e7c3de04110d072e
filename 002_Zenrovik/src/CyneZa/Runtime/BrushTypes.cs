/*
 * Enumerates brush shapes, sphere or square, and a single-valued brush type.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public enum BrushShape
    {
        Sphere,
        Square,
    }

    public enum BrushType
    {
        Base,
    }
}
