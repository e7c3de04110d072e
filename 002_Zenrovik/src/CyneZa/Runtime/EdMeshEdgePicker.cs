/*
 * Picks edges on the GPU. Setup uploads pairs of points to the CyneZa_PickEdge compute shader and
 * allocates an append buffer for its output. Pick builds a matrix from mesh-local space into
 * rect-relative coordinates, plus a near plane, and dispatches the kernel in chunks. It reads back
 * the ints the kernel appends and returns them without duplicates. Current hands out one lazily
 * created shared instance. Setup must run before Pick, and Dispose releases the GPU buffers, so
 * Setup is needed again before the next Pick.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.CyneZa.Runtime
{
    public class EdMeshEdgePicker
    {
        static EdMeshEdgePicker edgePicker;
        /// <summary>
        /// Cap on thread groups per Dispatch call; 65535 is the per-dimension group limit of common
        /// compute APIs. It also caps the append buffer's capacity.
        /// </summary>
        static int maxGroupCount = 65535;

        ComputeShader shader;
        ComputeBuffer vertexBuffer;
        ComputeBuffer resultBuffer;
        ComputeBuffer resultCountBuffer;
        int _kernel;
        int dispatchCount;

        /// <summary>
        /// Created on first access and then reused. Buffers made by Setup stay on this instance
        /// until Dispose.
        /// </summary>
        public static EdMeshEdgePicker Current
        {
            get
            {
                if (edgePicker == null)
                {
                    edgePicker = new EdMeshEdgePicker();
                }

                return edgePicker;
            }
        }

        public void Setup(Vector3[] vertex)
        {
            UMLogger.Debug($"{GetType().Name}: Setup : {GetHashCode()} ", LogFilter.ComputeShader);

            if (shader == null)
            {
                shader = Resources.Load("Materials/Picking/CyneZa_PickEdge", typeof(ComputeShader)) as ComputeShader;
            }

            // Each element packs two consecutive Vector3s (six floats), so the input is read as
            // point pairs. With 10 points there are 5 elements; an odd count drops the last point
            // through integer division.
            vertexBuffer = new ComputeBuffer(vertex.Length / 2, sizeof(float) * 3 * 2);
            vertexBuffer.SetData(vertex);

            // Append buffer for the kernel's int results, sized to the pair count but never more
            // than 65535 entries.
            resultBuffer = new ComputeBuffer(Mathf.Min(maxGroupCount, vertex.Length / 2), sizeof(int), ComputeBufferType.Append);

            _kernel = shader.FindKernel("CSMain");

            uint threadGroupSizeX, threadGroupSizeY, threadGroupSizeZ;
            shader.GetKernelThreadGroupSizes(_kernel, out threadGroupSizeX, out threadGroupSizeY, out threadGroupSizeZ);

            // One thread per pair, rounded up to whole groups. For example, 1000 pairs with a
            // group size of 64 give ceil(15.625) = 16 groups.
            dispatchCount = Mathf.CeilToInt(vertex.Length / 2 / (float) threadGroupSizeX);

            shader.SetBuffer(_kernel, "vertexBuffer", vertexBuffer);
            shader.SetBuffer(_kernel, "resultBuffer", resultBuffer);

            // One-uint buffer that receives the append counter through CopyCount, so the result
            // count can be read back.
            resultCountBuffer = new ComputeBuffer(1, sizeof(uint), ComputeBufferType.IndirectArguments);
        }

        public int[] Pick(Camera camera, Matrix4x4 localToWorldMatrix, Rect rect)
        {
            // Together with the next two lines this maps clip space onto the rect: x becomes
            // (pixelX - rect.xMin) / rect.width, and y is flipped to count down from the top. For
            // example, NDC x = -1 with xMin 0 gives 0, and the rect's right edge gives 1.
            float x = camera.pixelWidth * 0.5f / rect.width;
            float y = camera.pixelHeight * 0.5f / rect.height;
            Matrix4x4 pixelRectMatrix = Matrix4x4.TRS(new Vector3(x - rect.xMin / rect.width, y - rect.yMin / rect.height, 0.0f), Quaternion.identity, new Vector3(x, -y, 1.0f));
            Matrix4x4 pixelProjectionMatrix = pixelRectMatrix * camera.projectionMatrix;
            Matrix4x4 localToCameraMatrix = camera.worldToCameraMatrix * localToWorldMatrix;
            Matrix4x4 projTM = pixelProjectionMatrix * localToCameraMatrix;
            // The camera forward and position are brought into mesh-local space, and the plane is
            // moved forward by nearClipPlane. A point v yields dot(forward, v) + w, which is
            // positive beyond that plane.
            Matrix4x4 inverse = localToWorldMatrix.inverse;
            Vector3 forward = inverse.MultiplyVector(camera.transform.forward);
            Vector3 position = inverse.MultiplyPoint(camera.transform.position);
            Vector4 plane = new Vector4(forward.x, forward.y, forward.z, -Vector3.Dot(forward, position) - camera.nearClipPlane);

            shader.SetMatrix("projTM", projTM);
            shader.SetVector("plane", plane);

            // Collects results across all chunks so an id appended more than once appears only
            // once.
            HashSet<int> set = new HashSet<int>();

            // Dispatches at most 65535 groups per pass; offset tells the kernel where the pass
            // starts. For example, 70000 groups run as one pass of 65535 and one of 4465.
            for (int i = 0; i < dispatchCount; i += maxGroupCount)
            {
                // The counter is reset before each pass, so the count read back covers only this
                // pass.
                resultBuffer.SetCounterValue(0);
                shader.SetInt("offset", i);
                shader.Dispatch(_kernel, Mathf.Min(maxGroupCount, dispatchCount - i), 1, 1);

                // The count is copied into the small buffer and read to size the array; GetData
                // then reads the first count entries of the append buffer.
                ComputeBuffer.CopyCount(resultBuffer, resultCountBuffer, 0);
                int[] countArray = { 0 };
                resultCountBuffer.GetData(countArray);
                int count = countArray[0];

                int[] result = new int[count];

                resultBuffer.GetData(result);

                for (int j = 0; j < count; j++)
                {
                    set.Add(result[j]);
                }
            }

            // The order follows HashSet enumeration, not the order in which the kernel appended
            // results.
            List<int> list = new List<int>(set);
            
            return list.ToArray();
        }

        /// <summary>
        /// Frees the three buffers but keeps the loaded shader, so a later Setup reuses it.
        /// </summary>
        public void Dispose()
        {
            UMLogger.Debug($"{GetType().Name}: Dispose : {GetHashCode()} ", LogFilter.ComputeShader);

            vertexBuffer.Release();
            resultBuffer.Release();
            resultCountBuffer.Release();
        }
    }
}
