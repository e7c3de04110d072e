/*
 * Sets or clears one UV channel's unwrapped flag on a set of faces. OnExecute records each face's
 * previous flag in RestoreUnwrappeds at the same index, then applies Unwrapped, and OnUndo writes
 * those flags back. OnExecute must therefore run before OnUndo, and FaceIDs must not change in
 * between.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
	public class UVFaceCommand : UVEditorCommand
	{
		[field: SerializeField]
		public int[] FaceIDs { get; set; }

		[field: SerializeField]
		public bool Unwrapped { get; set; }

		[field: SerializeField]
		public int UVChannel { get; set; }

		[SerializeField]
		internal bool[] RestoreUnwrappeds;

		public override EdBuildHint BuildHint
		{
			get { return EdBuildHint.All; }
		}

		public UVFaceCommand()
		{
		}

		/// <summary>
		/// A null sequence gives an empty face list; UVChannel is not set here and stays 0 unless
		/// assigned.
		/// </summary>
		public UVFaceCommand(IEnumerable<int> inFaceIDs, bool inUnwrapped)
		{
			if (inFaceIDs != null)
			{
				FaceIDs = inFaceIDs.ToArray();
			}
			else
			{
				FaceIDs = new int[0];
			}
			Unwrapped = inUnwrapped;
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			RestoreUnwrappeds = new bool[FaceIDs.Length];
			for (int i = 0; i < FaceIDs.Length; ++i)
			{
				var faceHelpher = new EdFaceHelper(GetEdMesh(), FaceIDs[i]);
				RestoreUnwrappeds[i] = faceHelpher.GetUnwrappedChannel(UVChannel);
				faceHelpher.SetUnwrappedChannel(UVChannel, Unwrapped);
			}
		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			for (int i = 0; i < FaceIDs.Length; ++i)
			{
				var faceHelpher = new EdFaceHelper(GetEdMesh(), FaceIDs[i]);
				faceHelpher.SetUnwrappedChannel(UVChannel, RestoreUnwrappeds[i]);
			}
		}
	}
}
