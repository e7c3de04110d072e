/*
 * Decodes the packed UV island stream into the serialized list. Each record starts with a one-byte
 * selected flag, followed by the base polygon ID block and the instance ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class UVIsland : PolygonResources
    {
        [SerializeField]
        public bool selected;

        public override void Read(BinaryReader binaryReader)
        {
            selected = binaryReader.ReadBoolean();
            base.Read(binaryReader);
        }
    }

    [Serializable]
    public class UVIslandManager
    {
        [SerializeField]
        private byte[] uvislandsStream_;
        [SerializeField]
        private List<UVIsland> uvislands_ = new List<UVIsland>();

        public void AfterDeserialize(int editMeshVersion)
        {
            // A null or empty stream leaves the list as it is. Otherwise a discarded int32 and an
            // int32 count precede count island records.
            if (uvislandsStream_ != null && uvislandsStream_.Length != 0)
            {
                using (var stream = new MemoryStream(uvislandsStream_))
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32();
                    int count = reader.ReadInt32();
                    uvislands_.Clear();
                    uvislands_.Capacity = count;
                    for (int i = 0; i < count; i++)
                    {
                        var island = new UVIsland();
                        island.Read(reader);
                        uvislands_.Add(island);
                    }
                }
                // The stream is cleared after decoding, so a repeated call does not decode it
                // again.
                uvislandsStream_ = null;
            }
        }
    }
}
