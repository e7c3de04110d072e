/*
 * Reuses List<int> instances through a static queue; a list must not be used after Release,
 * because a later Get may hand it out again.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime
{
	public static class ListCachePool
	{
		private static Queue<List<int>> queueIDTypeList = new Queue<List<int>>();

		public static List<int> Get()
		{
			return (queueIDTypeList.Count > 0) ? queueIDTypeList.Dequeue() : new List<int>();
		}

		public static void Release(List<int> idTypeList)
		{
			idTypeList.Clear();
			queueIDTypeList.Enqueue(idTypeList);
		}
	}
}
