/*
 * Pairs a face ID with a color, and can shift the ID down by a per-face offset table when element
 * IDs are renumbered.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	[System.Serializable]
	public struct EdFaceColor
	{
		[UnityEngine.SerializeField]
		public int faceID;
		[UnityEngine.SerializeField]
		public Color32 color32;

		public int linkedElementID
		{
			get
			{
				return faceID;
			}
		}

		internal void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
		{
			// -1 marks no face and is skipped because it cannot index the buffer; e.g. faceID 7
			// with fBuffer[7] = 2 becomes 5.
			if (faceID != -1)
				faceID -= offsetBuffers.fBuffer[faceID];
		}
	}
}
