/*
 * Stores an FFD3x3x3Modifier by handing its properties block to FFDModifierPropertiesDataPack, and
 * writes that block back into an already created modifier of the same class.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct FFD3x3x3ModifierDataPack : UMXModifierDataPack
	{
		[Key(0)]
		public FFDModifierPropertiesDataPack properties;
		public void Serialize(FFD3x3x3Modifier modifier)
		{
			properties.Serialize(modifier.properties);
		}

		[IgnoreMember]
		public Type ModifierType { get { return typeof(FFD3x3x3Modifier); } }

		public void Deserialize(UMXModifier modifier)
		{
			var modifierReal = modifier as FFD3x3x3Modifier;
			UnityEngine.Debug.Assert(modifierReal != null);

			// The field is passed by ref so the callee writes straight into the modifier's own
			// field.
			properties.Deserialize(ref modifierReal.properties);
		}
	}

}
