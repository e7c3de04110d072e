/*
 * Wraps a hotspot object reference in a UnityObjectLink under MessagePack key 0 and passes
 * Serialize and Deserialize straight through to that link.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct CyneZaHotspotObjectLink
    {
        [Key(0)]
        public UnityObjectLink hotspotObjectLink;

        public void Serialize(CyneZaHotspot materialObject)
        {
            this.hotspotObjectLink.Serialize(materialObject);
        }

        public void Deserialize(out CyneZaHotspot materialObject)
        {
            this.hotspotObjectLink.Deserialize(out materialObject);
        }
    }
}
