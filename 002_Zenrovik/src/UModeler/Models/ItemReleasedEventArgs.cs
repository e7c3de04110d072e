/*
 * Event arguments carrying an item plus a flag, fixed at construction, that tells whether the item
 * was destroyed.
 */
namespace Zenrovik.UModeler.Models
{
    public class ItemReleasedEventArgs<T> : ItemEventArgs<T>
    {
        public ItemReleasedEventArgs(T item, bool isDestroyed) : base(item)
        {
            IsDestroyed = isDestroyed;
        }

        public bool IsDestroyed { get; }
    }
}
