/*
 * Declares the native OpenSubdiv entry points and packs the subdivision choices into one integer.
 * InitSubdivision takes the mesh topology and a packed value from SetOption, and returns an
 * integer ID. The two update calls and DeleteSubdivision take that ID. Its three ref counts may be
 * written back by the native side before the caller fills output arrays through the update calls.
 */
using UnityEngine;
using System.Runtime.InteropServices;


namespace UMX3rdParty.OpenSubdiv
{
public class OpenSubdiv
{

    public enum VtxBoundaryInterpolation
    {
        EdgeOnly = 1,
        EdgeAndCorner = 2
    };
    public enum FVarLinearInterpolation
    {
        None = 0,
        CornersOnly,
        CornersPlus1,
        CornersPlus2,
        Boundaries,
        All
    };
    public enum CreasingMethod
    {
        CREASE_UNIFORM = 0,
        CREASE_CHAIKIN = 1
    };

    public enum TriangleSubdivision
    {
        TRI_SUB_CATMARK = 0,
        TRI_SUB_SMOOTH = 1
    };


    [DllImport("OpenSubdiv", EntryPoint = "InitOpenCL")]
    public static extern bool InitOpenCL();

    [DllImport("OpenSubdiv", EntryPoint = "InitSubdivision")]
    public static extern int InitSubdivision(int maxLevel, int numVertices, int numUVs, int numFaces, int[] vertsPerFace, int[] vertFaces, int[] uvFaces, ref int lenVertCount, ref int lenUVCount, ref int lenFacesCount, int subOptions);

    [DllImport("OpenSubdiv", EntryPoint = "UpdateSubdivisionVertexBuffer")]
    public static extern void UpdateSubdivisionVertexBuffer(int subdivisionID, Vector3[] verts, Vector2[] uvs, [Out] Vector3[] outVertex, [Out] Vector2[] outUV);

    [DllImport("OpenSubdiv", EntryPoint = "UpdateSubdivisionIndexBuffer")]
    public static extern void UpdateSubdivisionIndexBuffer(int subdivisionID, int[] outVertIndices, int[] outUVIndices, int[] outParentFaces);

    [DllImport("OpenSubdiv", EntryPoint = "DeleteSubdivision")]
    public static extern void DeleteSubdivision(int subdivisionID);

    [DllImport("OpenSubdiv", EntryPoint = "IsEnableOpenCL")]
    public static extern bool IsEnableOpenCL();

    [DllImport("OpenSubdiv", EntryPoint = "ReleaseOpenCL")]
    public static extern void ReleaseOpenCL();

    public static int SetOption(VtxBoundaryInterpolation interpolation = VtxBoundaryInterpolation.EdgeOnly,
                                FVarLinearInterpolation linearInterpolation = FVarLinearInterpolation.None,
                                CreasingMethod creasing = CreasingMethod.CREASE_UNIFORM,
                                TriangleSubdivision triangleSubdivision = TriangleSubdivision.TRI_SUB_CATMARK)
    {
        // Bits 0-1 hold boundary interpolation, bits 2-4 the face-varying mode (values 0-5 fit in
        // three bits), bit 5 creasing and bit 6 the triangle rule; for example EdgeAndCorner,
        // CornersOnly, Chaikin and Smooth give 2 | 4 | 32 | 64 = 102, while the defaults give 1.
        return (int)interpolation | ((int)linearInterpolation << 2) | ((int)creasing << 5) | ((int)triangleSubdivision << 6);
    }


}

} // namespace
