/*
 * Stores an FFD4x4x4Modifier by handing its properties block to FFDModifierPropertiesDataPack, and
 * writes that block back into an already created modifier of the same class.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
	[MessagePackObject]
	public struct FFD4x4x4ModifierDataPack : UMXModifierDataPack
	{
		[Key(0)]
		public FFDModifierPropertiesDataPack properties;

		public void Serialize(FFD4x4x4Modifier modifier)
		{
			properties.Serialize(modifier.properties);
		}

		[IgnoreMember]
		public Type ModifierType { get { return typeof(FFD4x4x4Modifier); } }

		public void Deserialize(UMXModifier modifier)
		{
			var modifierReal = modifier as FFD4x4x4Modifier;
			UnityEngine.Debug.Assert(modifierReal != null);
			
			// The field is passed by ref so the callee writes straight into the modifier's own
			// field.
			properties.Deserialize(ref modifierReal.properties);
		}
	}

}
