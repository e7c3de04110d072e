/*
 * Mirrors a BendModifier's seven settings into a MessagePack struct and back. Serialize copies the
 * values from a live modifier. Deserialize writes them onto a modifier instance that the loader
 * has already created for the type that ModifierType reports.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct BendModifierDataPack : UMXModifierDataPack
	{
		/// <summary>
		/// The integer keys fix each field's slot in the saved data, so renumbering them breaks
		/// reading data written earlier.
		/// </summary>
		[Key(0)]
		public float               Angle;
		[Key(1)]
		public float               Direction;
		[Key(2)]
		public BendModifier.EBendAxis BendAxis;
		[Key(3)]
		public bool                LimitEffect;
		[Key(4)]
		public float               UpperLimit;
		[Key(5)]
		public float               LowerLimit;
		[Key(6)]
		public Vector3               Pivot;

		public void Serialize(BendModifier modifier)
		{
			Angle       = modifier.Angle;
			Direction   = modifier.Direction;
			BendAxis    = modifier.BendAxis;
			LimitEffect = modifier.LimitEffect;
			UpperLimit  = modifier.UpperLimit;
			LowerLimit  = modifier.LowerLimit;
			Pivot       = modifier.Pivot;
		}

		/// <summary>
		/// This member is left out of the packed data and only tells the loader which modifier
		/// class to instantiate.
		/// </summary>
		[IgnoreMember]
		public Type ModifierType => typeof(BendModifier);

		public void Deserialize(UMXModifier modifier)
		{
			var modifierReal = modifier as BendModifier;
			UnityEngine.Debug.Assert(modifierReal != null);

			modifierReal.Angle       = Angle;
			modifierReal.Direction   = Direction;
			modifierReal.BendAxis    = BendAxis;
			modifierReal.LimitEffect = LimitEffect;
			modifierReal.UpperLimit  = UpperLimit;
			modifierReal.LowerLimit  = LowerLimit;
			modifierReal.Pivot       = Pivot;
		}
	}
}
