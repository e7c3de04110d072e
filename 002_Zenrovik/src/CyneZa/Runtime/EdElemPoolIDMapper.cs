/*
 * Groups six old-to-new ID remap tables, one each for vertices, edges, loops, faces, face holes
 * and UVs. The constructor keeps references to the caller's dictionaries and adds a -1 to -1 entry
 * to any table that lacks one. As a result, looking up the "no element" ID -1 passes it through
 * unchanged instead of throwing KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public struct EdElemPoolIDMapper
    {
        /// <summary>
        /// readonly fixes only the reference, so entries can still be added to or removed from each
        /// table.
        /// </summary>
        public readonly Dictionary<int, int> VertexIDMapper;
        public readonly Dictionary<int, int> EdgeIDMapper;
        public readonly Dictionary<int, int> LoopIDMapper;
        public readonly Dictionary<int, int> FaceIDMapper;
        public readonly Dictionary<int, int> FaceHoleIDMapper;
        public readonly Dictionary<int, int> UVIDMapper;
        public EdElemPoolIDMapper(
            Dictionary<int, int> inVertexIDMapper
            , Dictionary<int, int> inEdgeIDMapper
            , Dictionary<int, int> inLoopIDMapper
            , Dictionary<int, int> inFaceIDMapper
            , Dictionary<int, int> inFaceHoleIDMapper
            , Dictionary<int, int> inUVIDMapper
        )
        {
            VertexIDMapper = inVertexIDMapper;
            EdgeIDMapper = inEdgeIDMapper;
            LoopIDMapper = inLoopIDMapper;
            FaceIDMapper = inFaceIDMapper;
            FaceHoleIDMapper = inFaceHoleIDMapper;
            UVIDMapper = inUVIDMapper;

            // A null dictionary throws NullReferenceException here, and an existing -1 entry is
            // left untouched.
            if (!VertexIDMapper.ContainsKey(-1))
            {
                VertexIDMapper[-1] = -1;
            }
            if (!EdgeIDMapper.ContainsKey(-1))
            {
                EdgeIDMapper[-1] = -1;
            }

            if (!LoopIDMapper.ContainsKey(-1))
            {
                LoopIDMapper[-1] = -1;
            }

            if (!FaceIDMapper.ContainsKey(-1))
            {
                FaceIDMapper[-1] = -1;
            }

            if (!FaceHoleIDMapper.ContainsKey(-1))
            {
                FaceHoleIDMapper[-1] = -1;
            }

            if (!UVIDMapper.ContainsKey(-1))
            {
                UVIDMapper[-1] = -1;
            }
        }
    }
}
