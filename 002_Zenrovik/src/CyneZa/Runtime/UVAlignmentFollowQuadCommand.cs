/*
 * Aligns the UVs of the quads that CollectFollowQuads reaches from an anchor face. The constructor
 * takes the UV channel from the selection and the face IDs from the argument or from the selected
 * UV faces. It then stores in UVIDs the UV ID of every loop of the collected quads. OnExecute
 * collects again, calls AlignQuad, then calls UpdateLoops.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public class UVAlignmentFollowQuadCommand : UVPositionCommand {
		private UVAlignmentFollowQuadCommand() {
		}
		public UVAlignmentFollowQuadCommand(CyneZaEditableMesh modelerMesh, int inAnchorFaceID, IEnumerable<int> inFaceIDs = null) {
			// Fails at once, because every later step in the constructor reads through the mesh.
			this.ModelerMesh = modelerMesh ?? throw new System.ArgumentNullException("modelerMesh");
			this.AnchorFaceID = inAnchorFaceID;
			this.UVChannel = this.ModelerMesh.GetSelection().UVChannel;

			if (inFaceIDs != null) {
				this.FaceIDs = inFaceIDs.ToArray();
			}
			else {
				this.FaceIDs = base.GetModeler().GetSelection().GetSelectedUVFaceIDs().ToArray();
			}

			var quadCollective = new CollectFollowQuads(base.GetEdMesh(), this.AnchorFaceID, this.UVChannel);
			quadCollective.Collect(null, true);
			// A set is used so that UVs shared by loops of neighbouring quads are listed once.
			HashSet<int> uvids = new HashSet<int>();
			foreach (var quad in quadCollective.CollectedFaceIDs) {
				foreach (var faceID in quad) {
					foreach (var loopID in new FaceLoopIter(base.GetEdMesh(), faceID, false)) {
						uvids.Add(base.GetEdMesh().LoopPool.GetMultiUVChannelUVID(loopID, this.UVChannel));
					}
				}
			}
			UVIDs = uvids.ToArray();
		}

		protected override void OnExecute(UMXCommandContext commandContext) {
			// Collection is repeated here, with the same arguments as in the constructor, so it
			// runs on the mesh state at execute time.
			var core = new CollectFollowQuads(GetEdMesh(), this.AnchorFaceID, this.UVChannel);
			core.Collect(null, true);
			core.AlignQuad();
			this.UpdateLoops();
		}

		[field: SerializeField]
		public int[] FaceIDs { get; set; }
		[field: SerializeField]
		public int AnchorFaceID { get; set; } = -1;
	}
}
