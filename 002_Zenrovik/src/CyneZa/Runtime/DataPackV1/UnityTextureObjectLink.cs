/*
 * Wraps a Unity object link so a texture can be packed as a reference and resolved back, with both
 * calls forwarding to that link.
 */
using UnityEngine;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct UnityTextureObjectLink
    {
        [Key(0)] public UnityObjectLink materialObjectLink;
        public void Serialize(Texture textureObject)
        {
            materialObjectLink.Serialize(textureObject);
        }
        public void Deserialize(out Texture textureObject)
        {
            materialObjectLink.Deserialize(out textureObject);
        }
    }
}
