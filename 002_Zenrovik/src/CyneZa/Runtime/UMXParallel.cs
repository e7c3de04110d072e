/*
 * Passes a partitioner and a loop body straight to Parallel.ForEach, including its
 * ParallelLoopState support.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;


namespace Zenrovik.CyneZa.Runtime
{
    public static class UMXParallel
    {

        internal static void ForEach<TSource>(Partitioner<TSource> source, Action<TSource, ParallelLoopState> body)
        {
            Parallel.ForEach(source, body);
        }
    }
}
