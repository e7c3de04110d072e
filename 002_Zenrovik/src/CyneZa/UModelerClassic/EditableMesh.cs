/*
 * Serializable container for classic mesh data: polygon lists, smoothing groups, UV islands and
 * polygon groups, with FormerlySerializedAs keeping older field names loadable. AfterDeserialize
 * has to run after loading. It decodes the packed polygon stream into mainPolygons_ and has the UV
 * island and smoothing group managers decode their own streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Serialization;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class EditableMesh
    {
        public int editMeshVersion;
        public byte[] mainPolygonsStream;
        public ulong activePolygonGroupId;

        [FormerlySerializedAs("main_polygons_")]
        public List<SimplePolygon> mainPolygons_ = new List<SimplePolygon>();
        [FormerlySerializedAs("sub_polygons_")]
        public List<SimplePolygon> subPolygons_ = new List<SimplePolygon>();
        [FormerlySerializedAs("smoothing_groups")]
        [FormerlySerializedAs("smoothingGroups")]
        public SmoothingGroupManager smoothingGroups_ = new SmoothingGroupManager();
        [FormerlySerializedAs("uvIslandManager")]
        public UVIslandManager uvIslandManager_ = new UVIslandManager();
        [FormerlySerializedAs("polygonGroupManager")]
        public PolygonGroupManager polygonGroupManager_ = new PolygonGroupManager();

        public int EditMeshVersion
        {
            get { return editMeshVersion; }
        }

        public void AfterDeserialize()
        {
            // A null or empty stream leaves the deserialized mainPolygons_ as it is.
            if (mainPolygonsStream != null && mainPolygonsStream.Length != 0)
            {
                using (var stream = new MemoryStream(mainPolygonsStream))
                using (var reader = new BinaryReader(stream))
                {
                    // Layout: one int32 that is read and discarded, an int32 count, then count
                    // SimplePolygon records read in order.
                    reader.ReadInt32();
                    int count = reader.ReadInt32();
                    var polygons = new List<SimplePolygon>(count);
                    for (int i = 0; i < count; i++)
                    {
                        polygons.Add(new SimplePolygon(reader));
                    }
                    // The list is replaced as a whole only after every record has been read.
                    mainPolygons_ = polygons;
                }
            }

            // Both managers get editMeshVersion and decode their own packed streams.
            uvIslandManager_.AfterDeserialize(editMeshVersion);
            smoothingGroups_.AfterDeserialize(editMeshVersion);
        }
    }
}
