/*
 * Declares a plain serializable value type with no behaviour: an edge ID plus a lower and an upper
 * float bound, filled in by whatever code builds it.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;
using DateTime = System.DateTime;
using Color = UnityEngine.Color;
using Vector2 = UnityEngine.Vector2;
using Vector4 = UnityEngine.Vector4;
using Random = UnityEngine.Random;
using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;
using Ray = UnityEngine.Ray;
using Plane = UnityEngine.Plane;
using Bounds = UnityEngine.Bounds;
using BindingFlags = System.Reflection.BindingFlags;
using Digit = System.UInt16;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	/// A struct to represent the range of the Edge that the face touches.
	/// </summary>
	[Serializable]
	public struct FaceRangeInEdge
	{
		public int edgeID;
		/// <summary>
		/// Nothing here keeps rangeMin at or below rangeMax, and as a struct every assignment
		/// copies all three fields.
		/// </summary>
		public float rangeMin;
		public float rangeMax;
	}
}
