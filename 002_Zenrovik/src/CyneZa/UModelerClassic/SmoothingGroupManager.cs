/*
 * Decodes the packed smoothing group stream into the serialized list. Each record is a name
 * string, read length-prefixed by BinaryReader, followed by the base polygon ID block and the
 * instance ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class SmoothingGroup : PolygonResources
    {
        [SerializeField]
        public string name;

        public override void Read(BinaryReader binaryReader)
        {
            name = binaryReader.ReadString();
            base.Read(binaryReader);
        }
    }

    [Serializable]
    public class SmoothingGroupManager
    {
        [SerializeField]
        private byte[] smoothingGroupStream_;
        [SerializeField]
        private List<SmoothingGroup> smoothing_groups_ = new List<SmoothingGroup>();

        public void AfterDeserialize(int editMeshVersion)
        {
            // A null or empty stream leaves the existing list untouched. Otherwise the layout is a
            // discarded int32, an int32 count, and then count group records.
            if (smoothingGroupStream_ != null && smoothingGroupStream_.Length != 0)
            {
                using (var stream = new MemoryStream(smoothingGroupStream_))
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32();
                    int count = reader.ReadInt32();
                    smoothing_groups_.Clear();
                    smoothing_groups_.Capacity = count;
                    for (int i = 0; i < count; i++)
                    {
                        var group = new SmoothingGroup();
                        group.Read(reader);
                        smoothing_groups_.Add(group);
                    }
                }
                // The stream is cleared after decoding, so a second call keeps the decoded groups
                // instead of decoding again.
                smoothingGroupStream_ = null;
            }
        }
    }
}
