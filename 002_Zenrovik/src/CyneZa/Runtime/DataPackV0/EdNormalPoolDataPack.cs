/*
 * Sizes arrays of loop IDs and rotations to an EdNormalPool's live element count, asserting that
 * the pool has no gaps, meaning its live count equals its last array index.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct EdNormalPoolDataPack
	{
		[Key(0)]
		public int[]         loopID;
		[Key(1)]
		public UnityEngine.Quaternion[]      normal;

		public void Serialize(EdNormalPool edNormalPool)
		{
			Debug.Assert(edNormalPool.GetAliveElemCount() ==
			             edNormalPool.GetArrayLastIndex());

			var length = edNormalPool.GetAliveElemCount();

			loopID = new int[length];
			normal = new UnityEngine.Quaternion[length];
		}

		internal void Deserialize(EdNormalPool normalPool)
		{
		}
	}
}
