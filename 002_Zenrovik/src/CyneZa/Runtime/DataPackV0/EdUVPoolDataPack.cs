/*
 * Copies a UV pool into two parallel arrays of vertex IDs and UVs and rebuilds the pool from them,
 * with slot i of both arrays matching pool index i.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct EdUVPoolDataPack
	{
		[Key(0)]
		public int[]         vertex;
		[Key(1)]
		public Vector2[]         uvs;

		public void Serialize(EdUVPool uvPool)
		{
			// The pool must be compact, so that indices 0 to length-1 are all live.
			Debug.Assert(uvPool.GetAliveElemCount() ==
			             uvPool.GetArrayLastIndex());

			var length = uvPool.GetAliveElemCount();

			vertex = new int[length];
			uvs    = new Vector2[length];

			for (int i = 0; i < length; i++)
			{
				vertex[i] = uvPool.GetVertexID(i);
				uvs[i]    = uvPool.GetUV(i);
			}
		}

		internal void Deserialize(EdUVPool uvPool)
		{
			Debug.Assert(vertex.Length == uvs.Length);
			Debug.Assert(vertex.Length == uvs.Length);

			var length = vertex.Length;
			uvPool.Empty();
			uvPool.AllocHeap(length, true);

			for (int i = 0; i < length; i++)
			{
				uvPool.Deserialize(i, vertex[i], uvs[i]);
			}
		}
	}
}
