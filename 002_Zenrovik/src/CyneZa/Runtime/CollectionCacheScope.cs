/*
 * A static flag, shared by every instance, marks whether a cache scope is open. Constructing a
 * scope sets the flag and logs an error if a scope is already open. Disposing clears
 * CollectionCacheManager and resets the flag, and CheckScope logs an error when it is called while
 * no scope is open.
 */
namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// By using cache collection, free allocation
    /// Those caches are shared
    /// </summary>
    public class CollectionCacheScope : System.IDisposable
    {
        static bool collectionEnable = false;

        public static void CheckScope()
        {
            if (!collectionEnable)
            {
                UnityEngine.Debug.LogError("Wrong Cache point.");
            }
        }

        public CollectionCacheScope()
        {
            if (collectionEnable)
            {
                UnityEngine.Debug.LogError("CollectionCacheScope already scoping.");
            }
            collectionEnable = true;
        }

        void System.IDisposable.Dispose()
        {
            // The caches are cleared before the flag drops, so nothing cached in this scope
            // carries into the next one.
            CollectionCacheManager.Clear();
            collectionEnable = false;
        }
    }
}
