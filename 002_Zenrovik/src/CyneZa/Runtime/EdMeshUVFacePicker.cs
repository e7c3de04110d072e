/*
 * GPU picking of mesh faces by their UV triangles against a rectangle, run through a compute
 * shader and kept as a lazily created shared instance. The constructor loads the shader. Setup
 * uploads the mesh's UVs and triangles, sizes the result buffers and binds them to the CSMain
 * kernel. Pick passes the rect's corners to the shader, dispatches in chunks of at most 65535
 * groups, reads back each chunk's append results and returns them without duplicates. Dispose
 * releases the buffers and clears the shared instance, so the next Current builds a new one.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.Loggings;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class EdMeshUVFacePicker 
    {
        private static EdMeshUVFacePicker uvFacePicker;

        /// <summary>
        /// Upper bound on thread groups per dispatch in Pick, and also a cap on the result buffer's
        /// capacity in Setup.
        /// </summary>
        private static int maxGroupCount = 65535; //(65535,1,1)

        private ComputeShader shader;
        private ComputeBuffer vertexBuffer,
                              trianglesBuffer,
                              resultBuffer,
                              resultCountBuffer;
        private int _kernel,
                    dispatchCount;

        public static EdMeshUVFacePicker Current
        {
            get
            {
                if (uvFacePicker == null)
                {
                    uvFacePicker = new EdMeshUVFacePicker();
                }
                return uvFacePicker;
            }
        }

        public EdMeshUVFacePicker()
        {
            // The shader is loaded once here; Setup reloads it only if this left it null.
            shader = Resources.Load("Materials/Picking/CyneZa_PickUVFace", typeof(ComputeShader)) as ComputeShader;
        }

        public void Setup(Mesh mesh)
        {
            // A null mesh, or one with no UVs, returns before any buffer is touched, so the
            // previous buffers and dispatchCount stay as they were.
            if (mesh == null || mesh.uv == null || mesh.uv.Length == 0)
            {
                return;
            }

            UMLogger.Debug($"{nameof(EdMeshUVFacePicker)}: Setup : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);
            var uvVertices = mesh.uv;
            var triangles = mesh.triangles;
            if (uvVertices.Length == 0 || triangles.Length == 0)
            {
                return;
            }

            if(shader == null)
            {
                shader = Resources.Load("Materials/Picking/CyneZa_PickUVFace", typeof(ComputeShader)) as ComputeShader;
            }

            // One two-float element per UV coordinate.
            vertexBuffer = new ComputeBuffer(uvVertices.Length, sizeof(float) * 2);
            vertexBuffer.SetData(uvVertices);

            // One element per triangle holding its three int indices (12 bytes).
            trianglesBuffer = new ComputeBuffer(triangles.Length / 3, sizeof(float) * 3);
            trianglesBuffer.SetData(triangles);

            // Capacity is the triangle count, capped at 65535.
            resultBuffer = new ComputeBuffer(Mathf.Min(maxGroupCount, triangles.Length / 3), sizeof(float), type: ComputeBufferType.Append);

            _kernel = shader.FindKernel("CSMain");
            shader.GetKernelThreadGroupSizes(_kernel, out var x, out _, out _);
            // Thread groups needed to cover every triangle; for example, 200 triangles with a
            // group size of 64 give 4 groups.
            dispatchCount = Mathf.CeilToInt((triangles.Length / 3) / (float)x);

            shader.SetBuffer(_kernel, "vertexBuffer", vertexBuffer);
            shader.SetBuffer(_kernel, "trianglesBuffer", trianglesBuffer);
            shader.SetBuffer(_kernel, "resultBuffer", resultBuffer);

            resultCountBuffer = new ComputeBuffer(1, sizeof(float), type: ComputeBufferType.IndirectArguments);
        }

        /// <summary>
        /// rect is passed to the shader unchanged as (xMin, yMin, xMax, yMax). On a fresh instance
        /// whose Setup returned early, dispatchCount is zero, so the loop is skipped and an empty
        /// array is returned.
        /// </summary>
        public int[] Pick(Rect rect)
        {
            UMLogger.Debug($"{nameof(EdMeshUVFacePicker)}: Pick Start : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);
            shader.SetVector("rect", new Vector4(rect.xMin, rect.yMin, rect.xMax, rect.yMax));

            HashSet<int> set = new HashSet<int>();
            for (int offset = 0; offset < dispatchCount; offset += maxGroupCount)
            {
                // The counter is reset per chunk, so each readback holds only that chunk's
                // appended values.
                resultBuffer.SetCounterValue(0);

                shader.SetInt("offset", offset);
                shader.Dispatch(_kernel, Mathf.Min(maxGroupCount, dispatchCount - offset), 1, 1);
                ComputeBuffer.CopyCount(resultBuffer, resultCountBuffer, 0);

                var counter = new int[] { 0 };
                resultCountBuffer.GetData(counter);
                var count = counter[0];

                var data = new int[count];
                resultBuffer.GetData(data);


                for (int i = 0; i < count; i++)
                {
                    // Values are added as read, with no decoding; the set removes repeats across
                    // chunks.
                    set.Add(data[i]);
                }
            }

            var ret = new List<int>(set);
            UMLogger.Debug($"{nameof(EdMeshUVFacePicker)}: Pick End : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);

            return ret.ToArray();
        }

        public void Dispose()
        {
            UMLogger.Debug($"{nameof(EdMeshUVFacePicker)}: Dispose : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);
            vertexBuffer?.Release();
            trianglesBuffer?.Release();
            resultBuffer?.Release();
            resultCountBuffer?.Release();
            // Clearing the shared field makes the next Current access construct a new instance and
            // load the shader again.
            uvFacePicker = null;
        }
    }
}
