/*
 * Maps a key element ID to a list of related element IDs. The lists are borrowed from
 * ListCachePool and handed back on Clear or finalization. SetElements appends to the key's list,
 * creating one on first use. GetElements returns the stored list itself, or null with a warning
 * when the key is absent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class EdIteratorCache
	{
		public Dictionary<int, List<int>> iteratorCache = new Dictionary<int, List<int>>();

		~EdIteratorCache()
		{
			Clear();
		}

		public void Clear()
		{
			foreach ( var pair in iteratorCache )
			{
				ListCachePool.Release( pair.Value );
			}

			iteratorCache.Clear();
		}

		public void SetElements( int keyElementID, int valueElement )
		{
			if( iteratorCache.TryGetValue( keyElementID, out List<int> idList ) )
			{
				idList.Add( valueElement );
				return;
			}

			List<int> elemList = ListCachePool.Get();
			elemList.Add( valueElement );

			iteratorCache.Add( keyElementID, elemList );
		}

		public List<int> GetElements( int elementID )
		{
			if( !iteratorCache.ContainsKey( elementID ) )
			{
				Debug.LogWarning( "Not Contained Element." );
				return null;
			}

			return iteratorCache[ elementID ];
		}
	}
}
