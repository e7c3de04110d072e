/*
 * Gives out arrays, lists, hash sets and dictionaries by routing each request to one static
 * CollectionCacheContainer per element type, and Clear resets every container. The containers are
 * static, so all callers in the process share the same state. The int container serves three
 * methods, so GetIntArray, GetElemIDTypeList and GetElemIDTypeHashSet all draw from one container.
 * No reset happens between requests in this class; callers that need fresh containers must call
 * Clear.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class CollectionCacheManager
    {
        private static CollectionCacheContainer<Vector2>
            vector2Container = new CollectionCacheContainer<Vector2>();
        
        private static CollectionCacheContainer<Vector3>
            vector3Container = new CollectionCacheContainer<Vector3>();
        
        private static CollectionCacheContainer<Vector4>
            vector4Container = new CollectionCacheContainer<Vector4>();
        
        /// <summary>
        /// Shared by GetIntArray, GetElemIDTypeList and GetElemIDTypeHashSet, so a Clear of this
        /// one container affects all three kinds of int collection.
        /// </summary>
        private static CollectionCacheContainer<int>
            ElemIDTypeContainer = new CollectionCacheContainer<int>();
        
        private static CollectionCacheContainer<Color32>
            color32Container = new CollectionCacheContainer<Color32>();

        
        /// <summary>
        /// The only two-parameter container, used only for the int-to-int dictionary returned by
        /// GetElemIDtoElemIDTypeContainer.
        /// </summary>
        private static CollectionCacheContainer<int,int> 
            ElemIDtoElemIDTypeContainer = new CollectionCacheContainer<int, int>();
        
        
        public static Vector2[] GetVector2Array(int capacity)
        {
            return vector2Container.GetArray(capacity);
        }
        
        public static Vector3[] GetVector3Array(int capacity)
        {
            return vector3Container.GetArray(capacity);
        }
        
        public static Vector4[] GetVector4Array(int capacity)
        {
            return vector4Container.GetArray(capacity);
        }

        public static Color32[] GetColor32Array(int capacity)
        {
            return color32Container.GetArray(capacity);
        }
        
        /// <summary>
        /// Draws from the same container as the element ID type list and hash set rather than from
        /// a separate int container.
        /// </summary>
        public static int[] GetIntArray(int capacity)
        {
            return ElemIDTypeContainer.GetArray(capacity);
        }
        
        public static List<Vector2> GetVector2List()
        {
            return vector2Container.GetList();
        }
        
        public static List<Vector3> GetVector3List()
        {
            return vector3Container.GetList();
        }
        
        public static List<Vector4> GetVector4List()
        {
            return vector4Container.GetList();
        }
        
        public static List<Color32> GetColor32List()
        {
            return color32Container.GetList();
        }
        
        public static List<int> GetElemIDTypeList()
        {
            return ElemIDTypeContainer.GetList();
        }
        
        public static HashSet<int> GetElemIDTypeHashSet()
        {
            return ElemIDTypeContainer.GetHashSet();
        }
        
        public static Dictionary<int,int> GetElemIDtoElemIDTypeContainer()
        {
            return ElemIDtoElemIDTypeContainer.GetDictionary();
        }

        /// <summary>
        /// Resets all six containers in one call; since the fields are static, this affects every
        /// caller holding collections from this class.
        /// </summary>
        public static void Clear()
        {
            vector2Container.Clear();
            vector3Container.Clear();
            vector4Container.Clear();
            ElemIDTypeContainer.Clear();
            color32Container.Clear();
            ElemIDtoElemIDTypeContainer.Clear();
        }

    }

}
