/*
 * Computes soft-selection weights on the GPU. Setup uploads every vertex position and the ids of
 * the selected vertices to the CyneZa_SoftSelection compute shader and allocates an append buffer
 * of (id, distance) records. Pick sets the range, dispatches in chunks, reads back the records the
 * kernel appends, and turns each distance into a weight with the caller's AnimationCurve, writing
 * into the caller's dictionary. Current is a lazily created shared instance; the order is Setup,
 * then Pick, then Dispose.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.CyneZa.Runtime
{
    public class EdMeshSoftSelection
    {
        static EdMeshSoftSelection softSelection;
        static int maxGroupCount = 65535;

        ComputeShader shader;
        ComputeBuffer vertexBuffer;
        ComputeBuffer selectVertexIDsBuffer;
        ComputeBuffer resultBuffer;
        ComputeBuffer resultCountBuffer;
        int _kernel;
        int dispatchCount;

        public static EdMeshSoftSelection Current
        {
            get
            {
                if (softSelection == null)
                {
                    softSelection = new EdMeshSoftSelection();
                }

                return softSelection;
            }
        }

        public void Setup(Vector3[] vertex, int[] selectVertexIDs)
        {
            if (shader == null)
            {
                shader = Resources.Load("Materials/Picking/CyneZa_SoftSelection", typeof(ComputeShader)) as ComputeShader;
            }

            UMLogger.Debug($"{GetType().Name}: Setup : {GetHashCode()} ", LogFilter.ComputeShader);

            // One Vector3 per vertex, not point pairs, so one thread per vertex.
            vertexBuffer = new ComputeBuffer(vertex.Length, sizeof(float) * 3);
            vertexBuffer.SetData(vertex);

            selectVertexIDsBuffer = new ComputeBuffer(selectVertexIDs.Length, sizeof(int));
            selectVertexIDsBuffer.SetData(selectVertexIDs);

            // The kernel receives both counts because the buffers carry no length of their own.
            shader.SetInt("vertexCount", vertex.Length);
            shader.SetInt("selectVertexCount", selectVertexIDs.Length);

            // Stride is 8 bytes, an int plus a float. GetData copies these raw records into
            // Result, so Result's field order must match the record the kernel writes. Capacity is
            // the vertex count, capped at 65535.
            resultBuffer = new ComputeBuffer(Mathf.Min(maxGroupCount, vertex.Length), sizeof(float) + sizeof(int), ComputeBufferType.Append);

            _kernel = shader.FindKernel("CSMain");

            uint threadGroupSizeX, threadGroupSizeY, threadGroupSizeZ;
            shader.GetKernelThreadGroupSizes(_kernel, out threadGroupSizeX, out threadGroupSizeY, out threadGroupSizeZ);
            // Default start index; Pick overwrites it for every pass.
            shader.SetInt("offset", 0);
            dispatchCount = Mathf.CeilToInt(vertex.Length / (float) threadGroupSizeX);

            shader.SetBuffer(_kernel, "vertexBuffer", vertexBuffer);
            shader.SetBuffer(_kernel, "selectVertexIDs", selectVertexIDsBuffer);
            shader.SetBuffer(_kernel, "resultBuffer", resultBuffer);

            resultCountBuffer = new ComputeBuffer(1, sizeof(uint), ComputeBufferType.IndirectArguments);
        }

        /// <summary>
        /// Readback layout for one kernel record: a vertex id followed by its distance.
        /// </summary>
        public struct Result
        {
            public int id;
            public float distance;
        }

        /// <summary>
        /// Fills the caller's dictionary with one weight per vertex the kernel reports.
        /// Dictionary.Add throws on an existing key, so the dictionary must not already hold those
        /// ids, and an id must not be reported twice.
        /// </summary>
        public void Pick(Dictionary<int, float> softSelectionWeightVertexIDs, AnimationCurve softSelectionCurve, float selectionRange)
        {
            UMLogger.Debug($"{GetType().Name}: Pick Start: {GetHashCode()} ", LogFilter.ComputeShader);
            shader.SetFloat("selectionRange", selectionRange);
            for (int i = 0; i < dispatchCount; i += maxGroupCount)
            {
                // Each pass starts from an empty append counter, so the count read back covers
                // only that pass.
                resultBuffer.SetCounterValue(0);
                shader.SetInt("offset", i);
                shader.Dispatch(_kernel, Mathf.Min(maxGroupCount, dispatchCount - i), 1, 1);
                ComputeBuffer.CopyCount(resultBuffer, resultCountBuffer, 0);
                int[] countArray = { 0 };
                resultCountBuffer.GetData(countArray);
                int count = countArray[0];

                EdMeshSoftSelection.Result[] result = new EdMeshSoftSelection.Result[count];

                resultBuffer.GetData(result);

                for (int j = 0; j < count; j++)
                {
                    // The weight is the curve sampled at the distance the kernel wrote. For
                    // example, a curve falling linearly from 1 at 0 to 0 at 1 maps a distance of
                    // 0.25 to 0.75.
                    softSelectionWeightVertexIDs.Add(result[j].id, softSelectionCurve.Evaluate(result[j].distance));
                }
                UMLogger.Debug($"{GetType().Name}: PickEnd : {GetHashCode()} ", LogFilter.ComputeShader);
            }
        }

        /// <summary>
        /// Releases all four buffers and keeps the shader for a later Setup.
        /// </summary>
        public void Dispose()
        {
            UMLogger.Debug($"{GetType().Name}: Dispose : {GetHashCode()} ", LogFilter.ComputeShader);

            vertexBuffer.Release();
            selectVertexIDsBuffer.Release();
            resultBuffer.Release();
            resultCountBuffer.Release();
        }
    }
}
