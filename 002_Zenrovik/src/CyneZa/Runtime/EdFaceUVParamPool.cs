/*
 * Stores one EdFaceUVParam per extra-element slot, keyed by a face ID, next to the header
 * bookkeeping inherited from EdExtraPool. Each parameter holds a list of FaceUVParam entries, and
 * SetUVParam keeps one entry per UV channel by replacing a match. Elements arrive by ID through
 * UpdateElement, UpdateElements, Deserialize and Set, or through Join, which appends another
 * pool's slots after shifting element and face IDs by an offset. ClearDead compacts live slots to
 * the front, and RemapIDs rewrites face IDs through the face mapper. The parameter array is
 * resized together with the headers in OnAllocHeap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
	public class PartialEdFaceUVParamPool : PartialPool
	{
		/// <summary>
		/// Runs in step with the inherited partialHeaders list: entry i belongs to header i, which
		/// is how UpdateElements reads them.
		/// </summary>
		public List<EdFaceUVParam> uvParams = new List<EdFaceUVParam>();
	}

	[Serializable]
	public class EdFaceUVParamPool : EdExtraPool, IExtraPoolType, IExtraPool<EdFaceUVParam>
	{
		[SerializeField]
		private EdFaceUVParam[] faceUVParams;
		public EdFaceUVParam[] FaceUVParams
		{
			get { return faceUVParams; }
		}

		protected override int ArrayOldCapacity
		{
			get { return faceUVParams.Length; }
		}

		public System.Type GetPrimaryElemPoolType()
		{
			return typeof(EdFacePool);
		}

		public System.Type GetElemType()
		{
			return typeof(EdFaceUVParam);
		}


		public override void CloneExtraPool(EdExtraPool destPool)
		{
			// destPool must be an EdFaceUVParamPool with room for at least this pool's Length
			// entries, or the copy fails.
			base.CloneExtraPool(destPool);
			EdFaceUVParamPool srcExatraPool = destPool as EdFaceUVParamPool;
			Array.Copy(faceUVParams, srcExatraPool.faceUVParams, faceUVParams.Length);
		}

		public override void CopyExtraPool(EdExtraPool destPool)
		{
			// Same requirement as CloneExtraPool: destPool must be an EdFaceUVParamPool whose
			// array is at least as long as this one.
			base.CopyExtraPool(destPool);
			EdFaceUVParamPool srcExatraPool = destPool as EdFaceUVParamPool;
			Array.Copy(faceUVParams, srcExatraPool.faceUVParams, faceUVParams.Length);
		}

		public void UpdateElement(EdElemHeader header, EdFaceUVParam inFaceUVParam)
		{
			// Stores the incoming uvParams list itself rather than a copy, unlike UpdateElements.
			base.UpdateExtraElementHeader(header);

			int id = header.id;
			{
				faceUVParams[id].faceID = inFaceUVParam.faceID;
				faceUVParams[id].uvParams = inFaceUVParam.uvParams;
			}
		}

		public void UpdateElement(List<EdElemHeader> headers, List<EdFaceUVParam> inFaceUVParam)
		{
			base.UpdateExtraElementHeaders(headers);

			// headers[i] pairs with inFaceUVParam[i], so the second list must be at least as long
			// as the first.
			for (int i = 0; i < headers.Count; i++)
			{
				int id = headers[i].id;
				{
					faceUVParams[id].faceID = inFaceUVParam[i].faceID;
					faceUVParams[id].uvParams = inFaceUVParam[i].uvParams;
				}
			}
		}

		public override void UpdateElements(PartialPool partialPool)
		{
			base.UpdateElements(partialPool);

			PartialEdFaceUVParamPool partialEdFaceUVParamPool = (partialPool as PartialEdFaceUVParamPool);
			if (partialEdFaceUVParamPool != null)
			{
				List<EdElemHeader> partialHeaders = partialEdFaceUVParamPool.partialHeaders;
				for (int i = 0; i < partialHeaders.Count; i++)
				{
					int id = partialHeaders[i].id;
					{
						faceUVParams[id].faceID = partialEdFaceUVParamPool.uvParams[i].faceID;
						// A fresh list keeps this pool from sharing the list object held by the
						// partial pool.
						faceUVParams[id].uvParams = new List<FaceUVParam>(partialEdFaceUVParamPool.uvParams[i].uvParams);
					}
				}
			}
		}

		internal void Deserialize(int id, EdFaceUVParam faceUVParam)
		{
			// Marks the slot alive before storing the value unchanged.
			InitHeader(id, true);
			faceUVParams[id] = faceUVParam;
		}

		/// <summary>
		/// The face ID serves as the key of each extra element.
		/// </summary>
		protected override int GetKeyID(int extraID)
		{
			return faceUVParams[extraID].faceID;
		}
		protected override void OnSetKeyID(int extraID, int keyID)
		{
			faceUVParams[extraID].faceID = keyID;
		}

		public override void Empty()
		{
			base.Empty();
			faceUVParams = new EdFaceUVParam[0];
		}

		public EdFaceUVParam Get(int id)
		{
			return faceUVParams[id];
		}

		public void Set(int id, EdFaceUVParam edFaceUVParam)
		{
			faceUVParams[id] = edFaceUVParam;
		}

		public void Join(EdFaceUVParamPool pool, EdElemOffset elemOffset)
		{
			// Visits every valid source slot, dead ones included; Add creates a header for each
			// but copies data only for live ones.
			for (int i = 0; i < pool.arrayValidSize; ++i)
			{
				Add(i, pool.headers[i], pool.faceUVParams[i], elemOffset);
			}
		}

		public override void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
		{
			base.ClearDead(offsetBuffers);
			int prevID = -1;
			int count = 0;


			// offsetBuffer[i] is how far live element i moves down. Example: with slots 0 and 2
			// alive and slot 1 dead, slot 2 has offset 1 and moves to 1, leaving count 2.
			int[] offsetBuffer = CreateOffsetBufferByDeadElems();
			for (int i = 0; i < arrayValidSize; i++)
			{
				int offset = offsetBuffer[i];
				if (IsAlive(i))
				{
					Debug.Assert(offset != -1);
					int newId = i - offset;
					// Live elements must land on consecutive new IDs, so the final resize to count
					// drops only dead slots.
					Debug.Assert(prevID == -1 || newId - prevID == 1);
					faceUVParams[newId] = faceUVParams[i];
					faceUVParams[newId].ApplyOffset(offsetBuffers);
					prevID = newId;
					count++;
				}
			}
			// Trims the array to the live count, then hands the same count to the base
			// bookkeeping.
			Array.Resize(ref faceUVParams, count);
			ClearAndReduceSize(count);
		}

		public override void RemapIDs(EdElemPoolIDMapper idMapper)
		{
			// Only live slots are remapped; dead slots keep their old face IDs. The index cache is
			// marked dirty afterwards because the keys changed.
			for (int i = 0; i < faceUVParams.Length; i++)
			{
				if (headers[i].alive == true)
				{
					faceUVParams[i].faceID = idMapper.FaceIDMapper[faceUVParams[i].faceID];
				}
			}
			SetIndexCacheDirty();
		}

		private void Add(int id, EdElemHeader header, EdFaceUVParam faceUVParam, EdElemOffset elemOffset)
		{
			// Example: source slot 3 with hOffset 10 lands in slot 13, and face ID 5 with fOffset
			// 100 becomes 105.
			int newElemID = id + elemOffset.hOffset;

			// arrayValidSize is assigned, not raised to a maximum, so it relies on Join visiting
			// source slots in ascending order.
			arrayValidSize = newElemID + 1;
			if (arrayValidSize >= faceUVParams.Length)
			{
				SetNewSize();
			}

			InitHeader(newElemID, header.alive);
			if (header.alive)
			{
				faceUVParams[newElemID].faceID = faceUVParam.faceID + elemOffset.fOffset;
				faceUVParams[newElemID].uvParams = new List<FaceUVParam>(faceUVParam.uvParams);
			}
		}

		protected override void OnAllocHeap(int size, bool keepData)
		{
			base.OnAllocHeap(size, keepData);
			faceUVParams = AllocArray(faceUVParams, size, keepData);
		}


		/// <summary>
		/// Linear scan that returns the first entry whose uvChannel matches, or -1 when none does.
		/// </summary>
		public int FindChannel(int id, int uvChannel)
		{
			for (int i = 0; i < faceUVParams[id].uvParams.Count; i++)
			{
				if (faceUVParams[id].uvParams[i].uvChannel == uvChannel)
				{
					return i;
				}
			}
			return -1;
		}

		public void SetFaceID(int extraID, int faceID)
		{
			// Work around of data corruption
			if (faceUVParams[extraID].uvParams == null)
			{
				faceUVParams[extraID].uvParams = new List<FaceUVParam>();
			}

			SetKeyID(extraID, faceID);
		}

		public int GetFaceID(int id)
		{
			return faceUVParams[id].faceID;
		}

		public void SetUVParam(int id, FaceUVParam faceUVParam)
		{
			faceUVParams[id].uvParams = new List<FaceUVParam>(faceUVParams[id].uvParams); // a command's backup may hold the old list
			// Replaces the entry for the same channel if there is one and appends otherwise, so
			// setting a channel twice updates it instead of duplicating it.
			int index = FindChannel(id, faceUVParam.uvChannel);

			if (index != -1)
			{
				faceUVParams[id].uvParams[index] = faceUVParam;
				return;
			}

			faceUVParams[id].uvParams.Add(faceUVParam);
		}

		public FaceUVParam? GetUVParam(int id, int uvChannel)
		{
			// A missing channel returns null instead of -1.
			int index = FindChannel(id, uvChannel);

			if (index == -1)
			{
				return null;
			}

			return faceUVParams[id].uvParams[index];
		}
	}
}
