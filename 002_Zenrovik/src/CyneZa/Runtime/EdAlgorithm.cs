/*
 * Declares bookkeeping types shared by the element pools. These are per-kind offset buffers read
 * while compacting dead slots, per-kind old-to-new ID tables read when remapping references,
 * per-kind offsets added when merging one pool into another, and bit flags naming the element
 * kinds.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Vector4 = UnityEngine.Vector4;
using Color = UnityEngine.Color;
using Mesh = UnityEngine.Mesh;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;
using Ray = UnityEngine.Ray;
using Plane = UnityEngine.Plane;
using Bounds = UnityEngine.Bounds;
using BindingFlags = System.Reflection.BindingFlags;
using Digit = System.UInt16;
using UModeler.MeshRebuild;
using UModeler.Render;
using UModeler.Utility;

namespace Zenrovik.CyneZa.Runtime
{
	//===============================================
	//============= EdElemDeadOffsetBuffers ================
	//=============
	[Serializable]
	public struct EdElemDeadOffsetBuffers
	{
		public int[] vBuffer;
		public int[] eBuffer;
		public int[] lBuffer;
		public int[] fBuffer;
		/// <summary>
		/// In EdFaceHolePool.ClearDead, hBuffer[i] is the number of positions that live face-hole
		/// slot i moves down.
		/// </summary>
		public int[] hBuffer;
	}

	/// <summary>
	/// pool 이 개별적으로 update 되면서 ID 가 바뀌지만 참조로는 서로 연결되어있는 상태 이기 때문에 잘못된 ID를 가리키게 됨을 해결하기 위한 ID Mapper
	/// </summary>
	public class EdElemPoolIDMapper
	{
		/// <summary>
		/// In RemapIDs each table is indexed by an old ID and yields the ID to store in its place.
		/// </summary>
		public int[] VertexIDMapper { get => vertexIDMapper; }
		public int[] EdgeIDMapper { get => edgeIDMapper; }
		public int[] LoopIDMapper { get => loopIDMapper; }
		public int[] FaceIDMapper { get => faceIDMapper; }
		public int[] FaceHoleIDMapper { get => faceHoleIDMapper; }

		private int[] vertexIDMapper;
		private int[] edgeIDMapper;
		private int[] loopIDMapper;
		private int[] faceIDMapper;
		private int[] faceHoleIDMapper;
	}

	[Serializable]
	public struct EdElemOffset
	{
		[Serializable]
		public struct EdOffsetData
		{
			public int vOffset;
			public int eOffset;
			public int lOffset;
			public int fOffset;
			public int hOffset;
		}
		
		public int vOffset;
		public int eOffset;
		public int lOffset;
		public int fOffset;
		public int hOffset;
		
		/// <summary>
		/// True only when all five offsets are zero, which is exactly DefaultValue.
		/// </summary>
		public bool empty => vOffset == 0 && eOffset == 0 && lOffset == 0 && fOffset == 0 && hOffset == 0;

		public static EdElemOffset DefaultValue => new EdElemOffset
		{
			vOffset = 0,
			eOffset = 0,
			lOffset = 0,
			fOffset = 0,
			hOffset = 0,
		};
	}

	/// <summary>
	/// Each kind is a distinct bit, so several kinds can be combined with | and tested with &amp;.
	/// </summary>
	public enum EdElementMask
	{
		None = 0,
		Vertex = 0x1,
		Edge = 0x2,
		Loop = 0x4,
		Face = 0x8,
		FaceHole = 0x10,
	}
}
