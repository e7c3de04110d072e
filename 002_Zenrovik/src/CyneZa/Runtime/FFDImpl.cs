/*
 * Free-form deformation of an editable mesh: each vertex inside an axis-aligned box is mapped to
 * normalized (u, v, h) coordinates and moved to the matching point of a trilinear, quadratic or
 * cubic Bezier volume built from a lattice of control points. ExecuteFFD is the entry point: it
 * copies the input into the output mesh, drops bone weights, deforms the copy in place through
 * FFDTransform, then rebuilds loop positions and UVs and invalidates the cache.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class FFDImpl
    {

        /// <summary>
        /// Bernstein form; at t = 0.5 the weights are 0.25, 0.5 and 0.25.
        /// </summary>
        static Vector3 QuadraticBezier(Vector3 P0, Vector3 P1, Vector3 P2, float t)
        {
            return (1 - t) * (1 - t) * P0 + 2 * (1 - t) * t * P1 + t * t * P2;
        }
    
        /// <summary>
        /// Bernstein form; at t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125.
        /// </summary>
        static Vector3 CubeBezier(Vector3 P0,Vector3 P1,Vector3 P2,Vector3 P3,float t)
        {
            return (1-t) * (1 - t) * (1 - t) * P0 + 3 * (1 - t) * (1 - t) * t * P1 + 3 * (1 - t) * t * t * P2 + t * t * t * P3;
        }

        /// <summary>
        /// points must hold segment cubed entries (8, 27 or 64) ordered with u varying fastest,
        /// then h, then v, so the index is u + segment*h + segment*segment*v. Any other segment
        /// value leaves every vertex unchanged.
        /// </summary>
        public static void FFDTransform(EdMesh outEdMesh, Vector3[] points, int segment, Vector3 boundMin, Vector3 boundMax)
        {
            Vector3 bound = boundMax - boundMin;           

            foreach (int vertexIndex in new VertexIter(outEdMesh)) 
            {
                Vector3 worldPos = outEdMesh.VertexPool.GetPos(vertexIndex);//获得当前顶点的局部坐标
                // Example: box (0,0,0) to (2,4,2) and vertex (1,1,2) give u = 0.5, v = 0.25, h =
                // 1. A flat axis maps to 0 instead of dividing by zero.
                float u = bound.x != 0f ? (worldPos.x - boundMin.x) / bound.x : 0f;//将局部坐标转换为0-1空间
                float v = bound.y != 0f ? (worldPos.y - boundMin.y) / bound.y : 0f;
                float h = bound.z != 0f ? (worldPos.z - boundMin.z) / bound.z : 0f;


                // Vertices more than 0.00001 outside the box on any axis keep their position.
                if (u >= -0.00001f && u <= 1.00001f
                    && v >= -0.00001f && v <= 1.00001f
                    && h >= -0.00001f && h <= 1.00001f)
                {//判断当前坐标是否在0-1空间得体积范围内，不在则不需要变形               
                    u = Mathf.Clamp01(u);//防止出现顶点在体积边缘计算出来的数值在0-1之外
                    v = Mathf.Clamp01(v);
                    h = Mathf.Clamp01(h);

                    if (segment == 2)//根据段数分别处理
                    {
                        // Lerp along u, then h, then v; with the eight points at the box corners
                        // in index order this gives back the original position.
                        Vector3 destPos = Vector3.Lerp(Vector3.Lerp(Vector3.Lerp(points[0], points[1], u), Vector3.Lerp(points[2], points[3], u), h), Vector3.Lerp(Vector3.Lerp(points[4], points[5], u), Vector3.Lerp(points[6], points[7], u), h), v);
                        outEdMesh.VertexPool.SetPos(vertexIndex, destPos);
                    }
                    else if (segment == 3)
                    {
                        // Nine u-curves combine into three h-curves per v slice, which then
                        // combine along v.
                        Vector3 destPos = QuadraticBezier(
                        QuadraticBezier(QuadraticBezier(points[0], points[1], points[2], u), QuadraticBezier(points[3], points[4], points[5], u), QuadraticBezier(points[6], points[7], points[8], u), h),
                        QuadraticBezier(QuadraticBezier(points[9], points[10], points[11], u), QuadraticBezier(points[12], points[13], points[14], u), QuadraticBezier(points[15], points[16], points[17], u), h),
                        QuadraticBezier(QuadraticBezier(points[18], points[19], points[20], u), QuadraticBezier(points[21], points[22], points[23], u), QuadraticBezier(points[24], points[25], points[26], u), h),
                        v);
                        outEdMesh.VertexPool.SetPos(vertexIndex, destPos);
                    }
                    else if (segment == 4)
                    {
                        Vector3 destPos = CubeBezier(
                        CubeBezier(CubeBezier(points[0], points[1], points[2], points[3], u), CubeBezier(points[4], points[5], points[6], points[7], u), CubeBezier(points[8], points[9], points[10], points[11], u), CubeBezier(points[12], points[13], points[14], points[15], u), h),
                        CubeBezier(CubeBezier(points[16], points[17], points[18], points[19], u), CubeBezier(points[20], points[21], points[22], points[23], u), CubeBezier(points[24], points[25], points[26], points[27], u), CubeBezier(points[28], points[29], points[30], points[31], u), h),
                        CubeBezier(CubeBezier(points[32], points[33], points[34], points[35], u), CubeBezier(points[36], points[37], points[38], points[39], u), CubeBezier(points[40], points[41], points[42], points[43], u), CubeBezier(points[44], points[45], points[46], points[47], u), h),
                        CubeBezier(CubeBezier(points[48], points[49], points[50], points[51], u), CubeBezier(points[52], points[53], points[54], points[55], u), CubeBezier(points[56], points[57], points[58], points[59], u), CubeBezier(points[60], points[61], points[62], points[63], u), h),
                        v);
                        outEdMesh.VertexPool.SetPos(vertexIndex, destPos);
                    }
                }
            }
        }

        /// <summary>
        /// Returns outMesh itself after filling it; inEdMesh serves only as the Clone source.
        /// </summary>
        public static EdMesh ExecuteFFD(EdMesh inEdMesh, EdMesh outMesh, int segment , FFDModifier.Properties properties)
        {                        
			inEdMesh.Clone(outMesh, false);
			outMesh.DisableBoneWeights();
			FFDTransform(outMesh, properties.Points, segment , properties.BoundMin, properties.BoundMax);
           
            // Positions changed, so loop data must be refreshed before the cache is invalidated.
            outMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            outMesh.InvalidateCache();
            return outMesh;
        }

    }

}
