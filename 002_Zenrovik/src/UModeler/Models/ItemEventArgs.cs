/*
 * Event argument carrying one item of type T, fixed at construction.
 */
namespace Zenrovik.UModeler.Models {
	public class ItemEventArgs<T> {
		public ItemEventArgs(T item) {
			Item = item;
		}

		public T Item { get; }
	}
}
