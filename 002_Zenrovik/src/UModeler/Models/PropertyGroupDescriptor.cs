/*
 * Names a group of property descriptors. The modifier property command lists these; nothing reads
 * a member of one yet.
 */
namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Property Descriptor의 그룹을 나타냅니다.
    /// </summary>
    public sealed class PropertyGroupDescriptor
    {
    }
}
