/*
 * Wraps a Unity Material reference in a UnityObjectLink under MessagePack key 0 and passes
 * Serialize and Deserialize straight through to that link.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct UnityMaterialObjectLink
    {
        [Key(0)]
        public UnityObjectLink materialObjectLink;

        public void Serialize(Material materialObject)
        {
            this.materialObjectLink.Serialize(materialObject);
        }

        public void Deserialize(out Material materialObject)
        {
            this.materialObjectLink.Deserialize(out materialObject);
        }
    }
}
