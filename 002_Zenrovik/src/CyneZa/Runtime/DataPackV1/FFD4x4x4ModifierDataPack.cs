/*
 * Class-based pack for FFD4x4x4Modifier. base.Serialize and base.Deserialize handle the fields
 * common to all modifiers first, then the properties block goes to FFDModifierPropertiesDataPack.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
	[MessagePackObject]
	public class FFD4x4x4ModifierDataPack : UMXModifierDataPack
	{
		/// <summary>
		/// Keys start at 4 and must not collide with any key the base UMXModifierDataPack declares.
		/// </summary>
		[Key(4)]
		public FFDModifierPropertiesDataPack properties;

		public override void Serialize(OperatorModifier operatorModifier)
		{
			base.Serialize(operatorModifier);
			var modifier = operatorModifier as FFD4x4x4Modifier;

			properties.Serialize(modifier.properties);
		}

		[IgnoreMember]
		public override Type ModifierType { get { return typeof(FFD4x4x4Modifier); } }

		public override void Deserialize(OperatorModifier modifier)
		{
			base.Deserialize(modifier);
			var modifierReal = modifier as FFD4x4x4Modifier;
			UnityEngine.Debug.Assert(modifierReal != null);

			properties.Deserialize(ref modifierReal.properties);
		}
	}

}
