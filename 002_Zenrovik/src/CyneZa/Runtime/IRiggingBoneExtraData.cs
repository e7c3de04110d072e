/*
 * Marks a class as extra data that a rigging bone carries (envelope, auto-weight exclusion, IK
 * target, stored poses, avatar bone mapping). RiggingExtraDataCollection keeps at most one of each
 * kind per bone, and the data packs save each kind through its own pack.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IRiggingBoneExtraData
    {
    }
}
