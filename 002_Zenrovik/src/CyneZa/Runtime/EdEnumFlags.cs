/*
 * Flag and kind enums plus small value structs for the editable mesh. The build, vertex, edge and
 * loop hints are byte bit sets that share bit places: 0x1 for positions, 0x10 for weights and 0x40
 * for indices or topology. The face hint gives its bits other meanings. Alias names reuse existing
 * values and add no state.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// These render states combine, for example Selected | UVSeam = 0x9.
    /// </summary>
    [Flags]
    public enum EEdRenderableFlag
    {
        None = 0x0,

        Selected = 0x1,
        Highlighted = 0x2,
        Poly2Tri = 0x4,

        UVSeam = 0x8,
        SharpSeam = 0x10,
    }

    /// <summary>
    /// These are bit values without [Flags]; Default is 0x3, and All sets all 16 low bits.
    /// </summary>
    public enum EActivateBuffer
    {
        Position = 0x1,
        Normal = 0x2,
        BoneWeight = 0x4,
        Color = 0x8,
        Default = Position | Normal,
        All = 0xFFFF,
    }

    public enum EGizmoType
    {
        None,
        View,       //ただ見るだけ

        Move,
        Rotate,
        Scale,
        Rect,
        Transform,  //移動・回転を行う
        Normal,
        Custom,
    }

    #region EdBitMask lists
    [Flags]
    public enum EdBuildHint : byte
    {
        None = 0x0,
        Positions = 0x1,
        UVs = 0x2,
        Normals = 0x4,
        Materials = 0x8,
        Weight = 0x10,
        Colors = 0x20,
        Indices = 0x40,
        Transform = 0x80,
        /// <summary>
        /// 0x1 | 0x2 | 0x10 | 0x20 = 0x33, so Normals, Materials, Indices and Transform are outside
        /// it.
        /// </summary>
        MeshAll = EdBuildHint.Positions | EdBuildHint.UVs | EdBuildHint.Weight | EdBuildHint.Colors,
        All = 0xFF,

        // The same bits under the names that other callers use.
        Nothing = None,
        /// <summary>
        /// Default is 0, the same as None, not a preset mix.
        /// </summary>
        Default = None,
        Move = Positions,
        Vertices = Positions,
        ModelerFlag = Positions,
        /// <summary>
        /// Equals MeshAll, 0x33.
        /// </summary>
        VertexBuffer = MeshAll,
        Topology = Indices,
        Structure = Indices,
        ElementCount = Indices,
        Mask = All,
    }
    
    [Flags, Serializable]
    public enum EdVertexHint : byte
    {
        None = 0x0,
        Positions = 0x1,
        BoneWeight = 0x10,
        EdgeTopology = 0x40,
        All = 0xFF,
    }

    [Flags]
    public enum EdgeFlag
    {
        None = 0,
        UVSeam = 0x01,
        Sharp = 0x02,
    }

    [Flags, Serializable]
    public enum EdEdgeHint : byte
    {
        None = 0x0,
        Positions = 0x1,
        Indices = 0x40,
        All = 0xFF
    }

    [Flags, Serializable]
    public enum EdLoopHint : byte
    {
        None = 0x0,
        Positions = 0x1,
        UVs = 0x2,
        Materials = 0x8,
        BoneWeight = 0x10,
        Colors = 0x20,
        Indices = 0x40,
        /// <summary>
        /// This is 0x33, the same number as EdBuildHint.MeshAll.
        /// </summary>
        MeshAll = EdLoopHint.Positions | EdLoopHint.UVs | EdLoopHint.BoneWeight | EdLoopHint.Colors,
        All = 0xFF,

        // The same bits under the names that other callers use.
        UV = UVs,
        UVMapping = UVs,
        UnwrapChanged = UVs,
        IndirectChanged = Indices,
    }

    /// <summary>
    /// Bit 0x1 means Plane here, not positions.
    /// </summary>
    [Flags, Serializable]
    public enum EdFaceHint : byte
    {
        None = 0x0,
        Plane = 0x1,
        BoundBox = 0x2,
        Triangles = 0x4,
        UVIsland = 0x8,
        UVBoundBox = 0x10,
        All = 0xFF,
    }

    /// <summary>
    /// The values 1, 2 and 4 have no [Flags], and they are the same numbers as BvhBuildHint's
    /// Vertex, Edge and Face.
    /// </summary>
    public enum EdMeshElemType
    {
        None = 0x0,

        Vertex = 0x1,
        Edge = 0x2,
        Face = 0x4,
    }

    /// <summary>
    /// The values run from 0 to 4 in sequence, so OR-ing does not work: Vertex | Edge equals Face.
    /// </summary>
    public enum EdUVElemType
    {
        None,

        Vertex,
        Edge,
        Face,
        Island,
    }
    #endregion

    /// <summary>
    /// As a struct, its default equality compares all three IDs.
    /// </summary>
    public struct EdLoopKey
    {
        public int uvID;
        public int VertexID;
        public int normalLoopID;
    };

    public struct EdElemOffset
    {
        public int vOffset;
        public int eOffset;
        public int lOffset;
        public int fOffset;
        public int hOffset;
        public int uOffset;
    }

    /// <summary>
    /// Seven array fields, all null in a default instance.
    /// </summary>
    public struct EdElemDeadOffsetBuffers
    {
        public int[] vBuffer;
        public int[] eBuffer;
        public int[] lBuffer;
        public int[] fBuffer;
        public int[] hBuffer;
        public int[] uBuffer;
        public int[] nBuffer;
    }
}
