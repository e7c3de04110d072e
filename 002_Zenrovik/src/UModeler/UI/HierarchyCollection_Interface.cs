/*
 * Both enumerators yield the visible rows in list order straight from the backing List. Changing
 * the collection during enumeration therefore throws InvalidOperationException from the List
 * enumerator.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
	public abstract partial class HierarchyCollection<T> : IEnumerable<T>, IEnumerable
		where T : class, IHierarchy
	{
		IEnumerator<T> IEnumerable<T>.GetEnumerator()
		{
			foreach (T item in this.itemList)
			{
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			foreach (T item in this.itemList)
			{
				yield return item;
			}
		}
	}
}
