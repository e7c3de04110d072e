/*
 * Modification kinds as single bits, for example Selection | EdMesh = 0x3.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public enum UMXCommandModificationType
    {
        None = 0,
        Selection = 0x1,
        EdMesh = 0x2,
        RiggingTree = 0x4,
        Materials = 0x8,
        Hotspot = 0x10,
    }
}
