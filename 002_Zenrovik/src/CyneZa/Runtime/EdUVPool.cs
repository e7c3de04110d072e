/*
 * Stores UV elements as two parallel arrays, an EdUV record holding a vertex ID and a Vector2
 * coordinate, both indexed by the same element ID, while liveness lives in the base-class headers.
 * OnAllocHeap resizes both arrays together, and Add, Join, Deserialize and UpdateElement write
 * both at one ID. ClearUnusedUV kills UVs whose vertex is dead, and ClearDead then packs the
 * survivors using offset buffers, so ClearUnusedUV must run before ClearDead for those UVs to be
 * dropped. RemapIDs rewrites the vertex references after vertex IDs change.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
	public class EdUVPool : EdElemPool
	{
		[SerializeField]
		private EdUV[] edUVs;

		[SerializeField]
		private Vector2[] uvs;

		protected override int ArrayOldCapacity
		{
			get { return edUVs.Length; }
		}

		public EdUV[] EdUVs
		{
			get { return edUVs; }
		}

		public Vector2[] UVs
		{
			get { return uvs; }
		}

		public void Clone(EdUVPool destPool)
		{
			base.Clone(destPool);

			// Array.Copy throws if either destination array is shorter than this pool's array.
			Array.Copy(edUVs, destPool.edUVs, edUVs.Length);
			Array.Copy(uvs, destPool.uvs, uvs.Length);
		}

		public void Copy(EdUVPool destPool)
		{
			base.Copy(destPool);

			Array.Copy(edUVs, destPool.edUVs, edUVs.Length);
			Array.Copy(uvs, destPool.uvs, uvs.Length);

			// Only the edUVs tail beyond this pool's length is reset to a default EdUV; the uvs
			// tail keeps what destPool already held.
			if (edUVs.Length < destPool.edUVs.Length)
			{
				EdUV notUsedUV = new EdUV();
				for (int i = edUVs.Length; i < destPool.edUVs.Length; i++)
				{
					destPool.edUVs[i] = notUsedUV;
				}
			}
		}

		public void UpdateElement(List<EdElemHeader> headers, List<EdUV> inUVs, List<Vector2> inUVCoords)
		{
			UpdateElementHeaders(headers);

			// inUVs and inUVCoords are read by the same position i as headers, so each needs at
			// least headers.Count entries.
			for (int i = 0; i < headers.Count; i++)
			{
				int localID = headers[i].id;

				edUVs[localID].vertex = inUVs[i].vertex;

				UVs[localID] = inUVCoords[i];
			}
		}

		internal void Deserialize(int id, int vertexID, Vector2 uv)
		{
			InitHeader(id, true);

			edUVs[id].vertex = vertexID;

			UVs[id] = uv;
		}

		/// <summary>
		/// Returns a reference, so the caller's edits land directly in the stored array.
		/// </summary>
		public ref EdUV Get(int id)
		{
			return ref edUVs[id];
		}

		public override void Empty()
		{
			base.Empty();

			edUVs = new EdUV[0];

			uvs = new Vector2[0];
		}

		public void Join(EdUVPool pool, EdElemOffset elemOffset)
		{
			// Slots are added in ascending order, because Add overwrites arrayValidSize with newID
			// + 1. For example, with uOffset 10 and vOffset 4, source UV 2 pointing at vertex 3
			// becomes UV 12 pointing at vertex 7.
			for (int i = 0; i < pool.GetArrayLastIndex(); i++)
			{
				Add(i, pool.headers[i], pool.edUVs[i], pool.UVs[i], elemOffset);
			}
		}

		public void ClearUnusedUV(EdVertexPool vertexPool)
		{
			for (int i = 0; i < arrayValidSize; i++)
			{
				if (IsAlive(i) && !vertexPool.IsAlive(edUVs[i].vertex))
				{
					Kill(i);
				}
			}
		}

		public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
		{
			int prevID = -1;
			int numValid = 0;
			for (int i = 0; i < arrayValidSize; i++)
			{
				// i minus uBuffer[i] is the packed slot. With slots 0 and 2 alive and slot 1 dead,
				// uBuffer[2] is 1, so slot 2 moves to 1; the assert below requires packed IDs to
				// be consecutive.
				int offset = offsetBuffers.uBuffer[i];
				if (IsAlive(i))
				{
					Debug.Assert(offset != -1);

					int newID = i - offset;

					bool validVertex = true;
					// A vertex ID of -1, or one past the end of vBuffer, is logged and copied
					// without ApplyOffset, so it keeps its old value.
					if (edUVs[i].vertex == -1 || offsetBuffers.vBuffer.Length <= edUVs[i].vertex)
					{
						Zenrovik.UModeler.Loggings.UMLogger.Warning(
							$"Wrong VertexID {edUVs[i].vertex} in UVID {i}.",
							nameof(EdUVPool));
						validVertex = false;
					}

					Debug.Assert((prevID == -1) || (newID - prevID == 1));

					edUVs[newID] = edUVs[i];
					uvs[newID] = uvs[i];

					if (validVertex)
					{
						edUVs[newID].ApplyOffset(offsetBuffers);
					}

					prevID = newID;

					numValid++;
				}
			}

			// Both arrays are trimmed to exactly the survivor count before the base state is
			// reduced to match.
			Array.Resize(ref edUVs, numValid);
			Array.Resize(ref uvs, numValid);

			ClearAndReduceSize(numValid);
		}

		public void RemapIDs(EdElemPoolIDMapper idMapper)
		{
			// Bounded by edUVs.Length rather than arrayValidSize, so headers must be at least as
			// long; dead entries keep their old vertex IDs.
			for (int i = 0; i < edUVs.Length; i++)
			{
				if (headers[i].alive)
				{
					edUVs[i].vertex = idMapper.VertexIDMapper[edUVs[i].vertex];
				}
			}
		}

		public void Add(int id, EdElemHeader header, EdUV rawUV, Vector2 uv, EdElemOffset elemOffset)
		{
			int newID = id + elemOffset.uOffset;

			// Set rather than maxed, so an out-of-order Add shrinks the valid size.
			arrayValidSize = newID + 1;
			// Grows once the valid size reaches capacity, even when newID itself still fits.
			if (arrayValidSize >= edUVs.Length)
			{
				SetNewSize();
			}

			InitHeader(newID, header.alive);

			// Dead entries only get a header; their EdUV and UV keep whatever the slot held.
			if (header.alive)
			{
				edUVs[newID].vertex = rawUV.vertex + elemOffset.vOffset;

				UVs[newID] = uv;
			}
		}

		protected override void OnAllocHeap(int size, bool keepData)
		{
			base.OnAllocHeap(size, keepData);

			edUVs = AllocArray(edUVs, size, keepData);
			uvs = AllocArray(uvs, size, keepData);
		}

		public void SetUV(int id, Vector2 uv)
		{
			uvs[id] = uv;
		}

		public Vector2 GetUV(int id)
		{
			return uvs[id];
		}

		public void SetVertexID(int id, int vertexID)
		{
			edUVs[id].vertex = vertexID;
		}

		public int GetVertexID(int id)
		{
			return edUVs[id].vertex;
		}
	}
}
