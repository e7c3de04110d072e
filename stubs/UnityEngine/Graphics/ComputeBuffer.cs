/*
 * Stand-in for Unity's ComputeBuffer: a GPU buffer kept as the data last set on it. No kernel
 * runs here, so GetData hands back what SetData gave (or zeros).
 */
using System;

namespace UnityEngine
{
    public sealed class ComputeBuffer : IDisposable
    {
        private Array data;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default)
        {
        }

        public ComputeBuffer(int count, int stride, ComputeBufferType type)
        {
            this.count = count;
        }

        public int count { get; }

        public void SetData(Array values)
        {
            data = (Array)values.Clone();
        }

        public void GetData(Array values)
        {
            Array.Clear(values, 0, values.Length);
            if (data != null && data.GetType() == values.GetType())
            {
                Array.Copy(data, values, Math.Min(data.Length, values.Length));
            }
        }

        public void SetCounterValue(uint counterValue)
        {
        }

        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
        {
        }

        public void Release()
        {
            data = null;
        }

        public void Dispose()
        {
            Release();
        }
    }
}
