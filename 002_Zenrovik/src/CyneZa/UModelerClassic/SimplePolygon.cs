/*
 * One polygon of the classic editable mesh: its 64-bit ID (the ID that UV islands and smoothing
 * groups refer to), its material and its corners in order. A packed record holds the uint64 ID,
 * the int32 material ID, an int32 corner count, then for each corner its position (3 floats),
 * UV (2 floats) and colour (4 floats).
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Zenrovik.CyneZa.UModelerClassic
{
    [Serializable]
    public class SimplePolygon
    {
        [SerializeField]
        public ulong polygonID_;
        [SerializeField]
        public int materialID_;
        [SerializeField]
        public List<Vertex> vertices_ = new List<Vertex>();

        public SimplePolygon()
        {
        }

        public SimplePolygon(BinaryReader binaryReader)
        {
            polygonID_ = binaryReader.ReadUInt64();
            materialID_ = binaryReader.ReadInt32();
            int count = binaryReader.ReadInt32();
            vertices_.Capacity = count;
            for (int i = 0; i < count; i++)
            {
                var vertex = new Vertex();
                vertex.pos = new Vector3(binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle());
                vertex.uv = new Vector2(binaryReader.ReadSingle(), binaryReader.ReadSingle());
                vertex.color = new Color(binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle(), binaryReader.ReadSingle());
                vertices_.Add(vertex);
            }
        }
    }
}
