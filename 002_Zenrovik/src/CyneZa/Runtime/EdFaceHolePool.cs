/*
 * Keeps face-hole records in an array indexed by the same slot IDs as the base pool's headers.
 * Each record names an owning face, an entry loop and the next and previous hole, and those hole
 * IDs chain the holes together with -1 marking an end. Every operation that reshapes the base pool
 * also reshapes this array: OnAllocHeap resizes it, ClearDead compacts it after kills, Join
 * appends another pool's slots shifted by offsets, and RemapIDs rewrites the stored references.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	//===============================================
	//=============
	//============= EdFaceHolePool ================
	//=============
	[Serializable]
	public class EdFaceHolePool : EdElemPool
	{
		public EdFaceHole[] FaceHoles { get => faceHoles; }

		[SerializeField]
		private EdFaceHole[] faceHoles;

		protected override int ArrayOldCapacity => faceHoles.Length;

		public void Clone(EdFaceHolePool destPool)
		{
			base.Clone(destPool);

			// Array.Copy throws if destPool.faceHoles is shorter than this array, so the base call
			// must leave the destination large enough.
			Array.Copy(faceHoles, destPool.faceHoles, faceHoles.Length);
		}

		public void Copy(EdFaceHolePool destPool)
		{
			base.Copy(destPool);

			Array.Copy(faceHoles, destPool.faceHoles, faceHoles.Length);
		}

		/// <summary>
		/// headers[i] and inFaceHole[i] are paired by position, and each header's id picks the slot
		/// to overwrite, so inFaceHole needs at least as many entries as headers.
		/// </summary>
		public void UpdateElement(List<EdElemHeader> headers, List<EdFaceHole> inFaceHole)
		{
			UpdateElementHeaders(headers);

			for (var i = 0; i < headers.Count; i++)
			{
				var availID = headers[i].id;

				faceHoles[availID].face = inFaceHole[i].face;
				faceHoles[availID].entryLoop = inFaceHole[i].entryLoop;
				faceHoles[availID].nextHole = inFaceHole[i].nextHole;
				faceHoles[availID].prevHole = inFaceHole[i].prevHole;
			}
		}

		public void Deserialize(int id, int faceID, int entryLoopID, int nextHoleID, int prevHoleID)
		{
			InitHeader(id, true);
			faceHoles[id].face = faceID;
			faceHoles[id].entryLoop = entryLoopID;
			faceHoles[id].nextHole = nextHoleID;
			faceHoles[id].prevHole = prevHoleID;
		}

		public override void Empty()
		{
			base.Empty();

			faceHoles = new EdFaceHole[0];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public EdFaceHole Get(int id)
		{
			return faceHoles[id];
		}

		/// <summary>
		/// Every slot below the source's arrayValidSize is appended, dead ones included, so slot
		/// positions stay aligned with the source. For example, with hOffset 10, source slot 3
		/// lands at 13 and its prevHole 2 becomes 12.
		/// </summary>
		public void Join(EdFaceHolePool pool, EdElemOffset elemOffset)
		{
			for (var i = 0; i < pool.arrayValidSize; i++)
			{
				Add(i, pool.headers[i], pool.faceHoles[i], elemOffset);
			}
		}

		//=============
		//============= Kill ================
		public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
		{
			var lastAliveID = -1;
			var newSize = 0;
			for (var i = 0; i < arrayValidSize; i++)
			{
				var hOffset = offsetBuffers.hBuffer[i];
				if (IsAlive(i))
				{
					Debug.Assert(hOffset != -1);

					// hBuffer[i] counts how far slot i moves down. With slot 0 alive, slot 1 dead,
					// slot 2 alive and hBuffer[2] = 1, slot 2 moves to 1. The target is never
					// above i, so writing in place only overwrites slots already processed.
					var newAvailID = i - hOffset;

					Debug.Assert(lastAliveID == -1 ||
					             newAvailID - lastAliveID == 1);

					faceHoles[newAvailID] = faceHoles[i];
					faceHoles[newAvailID].ApplyOffset(offsetBuffers);

					lastAliveID = newAvailID;
					newSize++;
				}
			}

			Array.Resize(ref faceHoles, newSize);
			ClearAndReduceSize(newSize);
		}

		public void RemapIDs(EdElemPoolIDMapper idMapper)
		{
			for (var i = 0; i < faceHoles.Length; i++)
			{
				// Dead slots are skipped, so their stale IDs are never run through the mappers.
				if (headers[i].alive)
				{
					faceHoles[i].face = idMapper.FaceIDMapper[faceHoles[i].face];
					faceHoles[i].entryLoop = idMapper.LoopIDMapper[faceHoles[i].entryLoop];
					faceHoles[i].nextHole = faceHoles[i].nextHole != -1 ? idMapper.FaceHoleIDMapper[faceHoles[i].nextHole] : -1;
					faceHoles[i].prevHole = faceHoles[i].prevHole != -1 ? idMapper.FaceHoleIDMapper[faceHoles[i].prevHole] : -1;
				}
			}
		}

		void Add(int id, EdElemHeader header, EdFaceHole faceHole, EdElemOffset elemOffset)
		{
			var availID = id + elemOffset.hOffset;
			// Growth is triggered once the new valid size reaches the array length, before the
			// slot is written.
			arrayValidSize = availID + 1;
			if (arrayValidSize >= faceHoles.Length)
			{
				SetNewSize();
			}

			InitHeader(availID, header.alive);

			if (header.alive)
			{
				faceHoles[availID].entryLoop = faceHole.entryLoop + elemOffset.lOffset;
				// -1 means there is no neighbouring hole; it is kept as is rather than shifted.
				faceHoles[availID].prevHole = faceHole.prevHole != -1 ? faceHole.prevHole + elemOffset.hOffset : -1;
				faceHoles[availID].nextHole = faceHole.nextHole != -1 ? faceHole.nextHole + elemOffset.hOffset : -1;
				faceHoles[availID].face = faceHole.face + elemOffset.fOffset;
			}
		}

		protected override void OnAllocHeap(int size, bool keepData)
		{
			base.OnAllocHeap(size, keepData);

			faceHoles = AllocArray(faceHoles, size, keepData);
		}

		public void SetFaceID(int id, int faceID)
		{
			faceHoles[id].face = faceID;
		}

		public int GetFaceID(int id)
		{
			return faceHoles[id].face;
		}

		public void SetEntryLoopID(int id, int entryLoopID)
		{
			faceHoles[id].entryLoop = entryLoopID;
		}

		public int GetEntryLoopID(int id)
		{
			return faceHoles[id].entryLoop;
		}

		public void SetNextHoleID(int id, int holeID)
		{
			faceHoles[id].nextHole = holeID;
		}

		public int GetNextHoleID(int id)
		{
			return faceHoles[id].nextHole;
		}

		public void SetPrevHoleID(int id, int holeID)
		{
			faceHoles[id].prevHole = holeID;
		}

		public int GetPrevHoleID(int id)
		{
			return faceHoles[id].prevHole;
		}
	}
}
