/*
 * Base for classic resources that refer to polygons by 64-bit ID. Read consumes an int32 count,
 * then count uint64 polygon IDs, then a uint64 instance ID. Derived types read their own fields
 * first and then call this.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class PolygonAndID
    {
        [SerializeField]
        public ulong polygonID_;
    }

    [Serializable]
    public abstract class PolygonResources
    {
        [SerializeField]
        private ulong instanceID_;
        [SerializeField]
        private List<PolygonAndID> polygonsAndIDs_ = new List<PolygonAndID>();

        public virtual void Read(BinaryReader binaryReader)
        {
            int count = binaryReader.ReadInt32();
            // Cleared so a repeated Read replaces the IDs rather than appending; capacity is
            // preset to the count.
            polygonsAndIDs_.Clear();
            polygonsAndIDs_.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var polygonAndID = new PolygonAndID();
                polygonAndID.polygonID_ = binaryReader.ReadUInt64();
                polygonsAndIDs_.Add(polygonAndID);
            }
            instanceID_ = binaryReader.ReadUInt64();
        }
    }
}
