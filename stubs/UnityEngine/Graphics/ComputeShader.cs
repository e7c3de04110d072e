/* Stand-in for Unity's ComputeShader: a GPU program; kernels are found by name and never run. */
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ComputeShader : Object
    {
        private readonly List<string> kernels = new List<string>();

        public int FindKernel(string name)
        {
            if (!kernels.Contains(name))
                kernels.Add(name);
            return kernels.IndexOf(name);
        }

        public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
        {
            // Fixed at 64×1×1 for every kernel here; Unity returns the thread group size the
            // kernel declares.
            x = 64;
            y = 1;
            z = 1;
        }

        public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer)
        {
        }

        public void SetInt(string name, int val)
        {
        }

        public void SetFloat(string name, float val)
        {
        }

        public void SetVector(string name, Vector4 val)
        {
        }

        public void SetMatrix(string name, Matrix4x4 val)
        {
        }

        public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
        {
        }
    }
}
