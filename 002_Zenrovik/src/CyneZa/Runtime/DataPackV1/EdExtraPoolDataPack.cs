/*
 * Base of the extra-pool packs; each Union tag is written with the payload and picks the concrete
 * pack on read, so a tag must keep its type.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [Union(0, typeof(EdEdgeFlagPoolDataPack))]
    [Union(1, typeof(EdFaceColorPoolDataPack))]
    [Union(2, typeof(EdCustomNormalPoolDataPack))]
    [Union(3, typeof(EdFaceUVParamPoolDataPack))]
    [Union(5, typeof(EdHotspotPoolDataPack))]
    [MessagePackObject()]
    public abstract class EdExtraPoolDataPack
    {
        public abstract System.Type GetPoolType();
        public abstract void Serialize(EdExtraPool pool);
        public abstract void Deserialize(EdExtraPool pool);
    }
}
