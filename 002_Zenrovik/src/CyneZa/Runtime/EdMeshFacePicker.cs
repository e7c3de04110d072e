/*
 * GPU face picking against a picking mesh, run through a compute shader and kept as one lazily
 * created shared instance. Setup loads the shader once, then rebuilds the vertex, triangle, color
 * and result buffers only when BuildCheck allows it, and binds them to the CSMain kernel. Pick
 * turns the camera, model matrix and selection rect into one matrix plus a near-clip plane in
 * model space. It dispatches the kernel in chunks, reads back the append buffer after each chunk
 * and returns the distinct decoded face indices. Setup must have built the buffers before Pick
 * runs, and Dispose releases them and resets the stored build version.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.Loggings;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class EdMeshFacePicker 
    {
        /// <summary>
        /// Backing field for Current, created on first access and never cleared in this class.
        /// </summary>
        private static EdMeshFacePicker facePicker;

        /// <summary>
        /// Pick splits its dispatch into chunks of at most this many thread groups along x; for
        /// example, 70000 groups run as one dispatch of 65535 and one of 4465.
        /// </summary>
        private static int maxGroupCount = 65535;   // each side of (65535, 1, 1)

        /// <summary>
        /// Build version of the mesh data last uploaded, compared in Setup to decide whether the
        /// buffers must be rebuilt.
        /// </summary>
        private EdBuildVersion buildVersion;
        private ComputeShader shader;
        private ComputeBuffer vertexBuffer,
                              trianglesBuffer,
                              extraBuffer,
                              resultBuffer,
                              resultCountBuffer;
        private int _kernel,
                    dispatchCount;

        public static EdMeshFacePicker Current
        {
            get
            {
                if (facePicker == null)
                {
                    facePicker = new EdMeshFacePicker();
                }
                return facePicker;
            }
        }

        public void Setup(IElemPickerMethods pickerMethods)
        {
            // 선택 Mesh는 Model Root Transform에 대해서 Vertex들이 채워짐
            var currBuildVersion = pickerMethods.GetBuildVersion();
            var edMesh = pickerMethods.GetEdMesh();
            var pickMesh = pickerMethods.GetPickingMesh();

            UMLogger.Debug($"{nameof(EdMeshFacePicker)}: Setup : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);
            
            // A freshly loaded shader passes All as the hint to BuildCheck; otherwise the hint
            // starts as None.
            EdBuildHint hint = EdBuildHint.None;
            if (shader == null)
            {
                shader = Resources.Load("Materials/Picking/CyneZa_PickFace", typeof(ComputeShader)) as ComputeShader;
                hint = EdBuildHint.All;
            }

            // shader는 첫 번째 build이면 로드되었기 때문에 이후 문제 없지만
            if (!buildVersion.BuildCheck(currBuildVersion, ref hint))
            {
                return;
            }

            var vertices = pickMesh.vertices;
            var colors = pickMesh.colors32;
            var triangles = pickMesh.triangles;

            // Old buffers are released before being replaced, because dropping a ComputeBuffer
            // reference does not free its GPU memory.
            vertexBuffer?.Release();
            trianglesBuffer?.Release();
            extraBuffer?.Release();
            resultBuffer?.Release();
            resultCountBuffer?.Release();

            vertexBuffer = new ComputeBuffer(vertices.Length, sizeof(float) * 3);
            vertexBuffer.SetData(vertices);

            // One element per triangle holding its three int indices, so the stride is 12 bytes;
            // sizeof(float) serves only as the 4-byte width.
            trianglesBuffer = new ComputeBuffer(triangles.Length / 3, sizeof(float) * 3);
            trianglesBuffer.SetData(triangles);

            // One 4-byte element per Color32 entry.
            extraBuffer = new ComputeBuffer(colors.Length, sizeof(float));
            extraBuffer.SetData(colors);

            // Append buffer whose capacity equals the triangle count; Pick resets its hidden
            // counter before every chunk.
            resultBuffer = new ComputeBuffer(triangles.Length / 3, sizeof(float), type: ComputeBufferType.Append);

            _kernel = shader.FindKernel("CSMain");
            shader.GetKernelThreadGroupSizes(_kernel, out var x, out _, out _);
            // Number of thread groups needed to cover every triangle; for example, 1000 triangles
            // with a group size of 64 give ceil(15.625) = 16 groups.
            dispatchCount = Mathf.CeilToInt((triangles.Length / 3) / (float)x);

            shader.SetBuffer(_kernel, "vertexBuffer", vertexBuffer);
            shader.SetBuffer(_kernel, "trianglesBuffer", trianglesBuffer);
            shader.SetBuffer(_kernel, "extraBuffer", extraBuffer);
            shader.SetBuffer(_kernel, "resultBuffer", resultBuffer);

            // One-element buffer that CopyCount fills with the append counter so the CPU can read
            // how many results were written.
            resultCountBuffer = new ComputeBuffer(1, sizeof(float), type: ComputeBufferType.IndirectArguments);

            // The version is stored only after every buffer is built, so an early return above
            // leaves the previous version in place.
            buildVersion = currBuildVersion;
        }

        /// <summary>
        /// Returns the distinct face indices the kernel reports for rect, and relies on Setup
        /// having created the buffers and kernel. backfaceSelect is passed to the shader as 1 or 0.
        /// </summary>
        public int[] Pick(Camera camera, Matrix4x4 localToWorldMatrix, Rect rect, bool backfaceSelect)
        {
            UMLogger.Debug($"{nameof(EdMeshFacePicker)}: Pick Start : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);
            //maximum warp per group is (16, 64, 16)
            
            float cx = camera.pixelWidth * 0.5f / rect.width;
            float cy = camera.pixelHeight * 0.5f / rect.height;
            float tx = cx - rect.xMin / rect.width;
            float ty = cy - rect.yMin / rect.height;
            // The negative y scale flips the axis, so rect's y is measured downward from the top
            // of the camera's pixel area.
            Matrix4x4 projTM = Matrix4x4.TRS(new Vector3(tx, ty, 0), Quaternion.identity, new Vector3(cx, -cy, 1)) * camera.projectionMatrix * camera.worldToCameraMatrix * localToWorldMatrix;
            Matrix4x4 invLocalToWorldMatrix = localToWorldMatrix.inverse;
            Vector3 cameraForward = invLocalToWorldMatrix.MultiplyVector(camera.transform.forward);

            shader.SetMatrix("projTM", projTM);
            // The plane is the camera's near clip plane expressed in model-local space: its normal
            // is the forward vector and d = -dot(normal, point on the near plane).
            shader.SetVector("plane", new Vector4(cameraForward.x, cameraForward.y, cameraForward.z, -Vector3.Dot(cameraForward, invLocalToWorldMatrix.MultiplyPoint(camera.transform.position + camera.transform.forward * camera.nearClipPlane))));
            shader.SetInt("backfaceSelect", backfaceSelect ? 1 : 0);

            HashSet<int> set = new HashSet<int>();
            for (int offset = 0; offset < dispatchCount; offset += maxGroupCount)
            {
                // Each chunk starts its append counter at zero, so count below covers only this
                // chunk's results.
                resultBuffer.SetCounterValue(0);

                shader.SetInt("offset", offset);
                shader.Dispatch(_kernel, Mathf.Min(maxGroupCount, dispatchCount - offset), 1, 1);
                ComputeBuffer.CopyCount(resultBuffer, resultCountBuffer, 0);

                var counter = new int[] { 0 };
                // GetData is a synchronous readback, so this waits for the dispatch to finish.
                resultCountBuffer.GetData(counter);
                var count = counter[0];

                var data = new int[count];
                resultBuffer.GetData(data);


                for (int i = 0; i < count; i++)
                {
                    // Each value is decoded with Triangulator.DecodeUInt and reduced by one; the
                    // set drops duplicates across chunks.
                    set.Add(Triangulator.DecodeUInt(data[i]) - 1);
                }
            }

            var ret = new List<int>(set);
            UMLogger.Debug($"{nameof(EdMeshFacePicker)}: Pick End : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);

            return ret.ToArray();
        }

        public void Dispose()
        {
            UMLogger.Debug($"{nameof(EdMeshFacePicker)}: Dispose : {GetHashCode()} ", logFilterOptions: Zenrovik.UModeler.Loggings.UMLogFilterOption.ComputeShader);
            // Resets the stored build version to a new EdBuildVersion before the buffers are
            // released.
            buildVersion = new EdBuildVersion();
            vertexBuffer.Release();
            trianglesBuffer.Release();
            extraBuffer.Release();
            resultBuffer.Release();
            resultCountBuffer.Release();
        }
    }
}
