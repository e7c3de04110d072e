/*
 * Packs a LinearArrayModifier's length type, batch count, direction and length, after the base
 * class handles the common modifier fields.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
	[MessagePackObject]
	public class LinearArrayModifierDataPack : UMXModifierDataPack
	{
		/// <summary>
		/// Keys continue from 4 and must stay unique across this class and its base.
		/// </summary>
		[Key(4)]
		public LengthType lengthType;
		[Key(5)]
		public int batchCount;
		[Key(6)]
		public Vector3 direction;
		[Key(7)]
		public float length;

		public override void Serialize(OperatorModifier operatorModifier)
		{
			base.Serialize(operatorModifier);
			var modifier = operatorModifier as LinearArrayModifier;

			lengthType = modifier.LengthType;
			batchCount = modifier.BatchCount;
			direction  = modifier.Direction;
			length     = modifier.Length;
		}

		[IgnoreMember]
		public override Type ModifierType => typeof(LinearArrayModifier);

		public override void Deserialize(OperatorModifier modifier)
		{
			base.Deserialize(modifier);
			var modifierReal = modifier as LinearArrayModifier;
			UnityEngine.Debug.Assert(modifierReal != null);

			// Values go straight into the properties fields, whereas Serialize read them through
			// the modifier's own members.
			modifierReal.properties.lengthType = lengthType;
			modifierReal.properties.batchCount = batchCount;
			modifierReal.properties.direction  = direction;
			modifierReal.properties.length     = length;
		}
	}
}
