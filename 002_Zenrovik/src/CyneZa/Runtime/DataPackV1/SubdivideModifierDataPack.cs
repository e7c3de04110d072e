/*
 * Packs a SubdivideModifier's level, its OpenSubdiv boundary and face-varying interpolation modes,
 * and its auto smoothing flag, after the base class handles the common modifier fields.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;

using UMX3rdParty.OpenSubdiv;


namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
	[MessagePackObject]
	public class SubdivideModifierDataPack : UMXModifierDataPack
	{
		/// <summary>
		/// Keys begin at 4 and must stay unique across this class and its base.
		/// </summary>
		[Key(4)]
		public int Level;
		[Key(5)]
		public OpenSubdiv.VtxBoundaryInterpolation interpolation;
		[Key(6)]
		public OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation;
		[Key(7)]
		public bool autoSmoothingGroup;

		public override void Serialize(OperatorModifier operatorModifier)
		{
			base.Serialize(operatorModifier);
			var modifier = operatorModifier as SubdivideModifier;

			Level       = modifier.SubdivisionLevel;
			interpolation = modifier.Interpolation;
			fVarLinearInterpolation    = modifier.LinearInterpolation;
			autoSmoothingGroup        = modifier.AutoSmoothingGroup;
		}

		[IgnoreMember]
		public override Type ModifierType => typeof(SubdivideModifier);

		public override void Deserialize(OperatorModifier modifier)
		{
			base.Deserialize(modifier);
			var modifierReal = modifier as SubdivideModifier;
			UnityEngine.Debug.Assert(modifier != null);

			// All four settings are applied in one SetModifierData call rather than field by
			// field.
			modifierReal.SetModifierData(Level, interpolation, fVarLinearInterpolation, autoSmoothingGroup);
		}
	}
}
