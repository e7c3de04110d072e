/*
 * Stores mesh options as parallel arrays of names and text values. On load each option is found by
 * name, so the order or number of saved entries may differ from the current set.
 */
using System;

using Zenrovik.CyneZa.Runtime.MessagePack;

using UnityEngine;



namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
	[MessagePackObject]
	public struct CyneZaEditableMeshOptionDataPack
	{
		[Key(0)]
		public string[] optionNames;

		[Key(1)]
		public string[] optionValues;

		public void Serialize(CyneZaEditableMeshOptions options)
		{
			optionNames  = new string[CyneZaEditableMeshOptions.OptionCount];
			optionValues = new string[CyneZaEditableMeshOptions.OptionCount];

			// Each name must match the string that Deserialize looks up, or that value is ignored
			// on load.
			optionNames[0]  = "RecalculateTangents";
			optionValues[0] = options.RecalculateTangents.ToString();
			optionNames[1]  = "AutoGenerateMeshCollider";
			optionValues[1] = options.AutoGenerateMeshCollider.ToString();
			optionNames[2]  = "SaveInSceneFolder";
			optionValues[2] = options.SaveInSceneFolder.ToString();
			optionNames[3]  = "AutoHotspotChannel";
			optionValues[3] = options.AutoHotspotChannel.ToString();
		}

		private bool TryGetOptionValue(string optionName, out string optionValue)
		{
			// A null or empty name array, a missing name, or a name with no matching value slot
			// all report not found.
			if (optionNames == null || optionNames.Length == 0)
			{
				optionValue = string.Empty;
				return false;
			}

			var index = Array.IndexOf(optionNames, optionName);
			if (index == -1 || index >= optionValues.Length)
			{
				optionValue = string.Empty;
				return false;
			}

			optionValue = optionValues[index];
			return true;
		}

		public void Deserialize(ref CyneZaEditableMeshOptions options)
		{
			string recalculateTangents;
			if (TryGetOptionValue("RecalculateTangents", out recalculateTangents))
			{
				// bool.Parse accepts only True or False, case-insensitive with surrounding spaces
				// trimmed, and throws on anything else.
				options.RecalculateTangents = bool.Parse(recalculateTangents);
			}

			string autoGenerateMeshCollider;
			if (TryGetOptionValue("AutoGenerateMeshCollider", out autoGenerateMeshCollider))
			{
				options.AutoGenerateMeshCollider = bool.Parse(autoGenerateMeshCollider);
			}

			string saveInSceneFolder;
			if (TryGetOptionValue("SaveInSceneFolder", out saveInSceneFolder))
			{
				options.SaveInSceneFolder = bool.Parse(saveInSceneFolder);
			}
			else
			{
				// A missing SaveInSceneFolder entry sets it to true, while the other missing
				// options keep their current values.
				options.SaveInSceneFolder = true;
			}
			string autoHotspotChannel;
			if (TryGetOptionValue("AutoHotspotChannel", out autoHotspotChannel))
			{
				options.AutoHotspotChannel = byte.Parse(autoHotspotChannel);
			}
		}
	}
}
