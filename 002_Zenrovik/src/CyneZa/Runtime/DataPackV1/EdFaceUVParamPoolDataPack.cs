/*
 * Packs an EdFaceUVParamPool into an array of per-face UV parameter packs and restores it.
 * GetPoolType lets callers match this pack to its pool class.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
	[MessagePackObject]
	public class EdFaceUVParamPoolDataPack : EdExtraPoolDataPack
	{
		[Key(0)]
		public EdFaceUVParamDataPack[] faceUVParams;

		public override Type GetPoolType()
		{
			return typeof(EdFaceUVParamPool);
		}

		public override void Serialize(EdExtraPool pool)
		{
			// A gap between the live count and the last index is only logged; serialization still
			// copies the first live-count slots.
			if (pool.GetAliveElemCount() != pool.GetArrayLastIndex())
			{
				Debug.LogError("Wrong FaceUVParam Count.");
			}

			var poolReal = pool as EdFaceUVParamPool;
			var length   = poolReal.GetAliveElemCount();

			faceUVParams = new EdFaceUVParamDataPack[length];

			for (int i = 0; i < length; i++)
			{
				faceUVParams[i].Serialize(poolReal.FaceUVParams[i]);
			}
		}

		public override void Deserialize(EdExtraPool pool)
		{
			var poolReal = pool as EdFaceUVParamPool;
			var length   = faceUVParams.Length;

			// The pool is emptied and sized to the saved count before its slots are refilled by
			// index.
			poolReal.Empty();
			poolReal.AllocHeap(length, true);

			for (int i = 0; i < length; i++)
			{
				poolReal.Deserialize(i, faceUVParams[i].Deserialize());
			}
		}
	}
}
