/*
 * Base of the UV tools that move existing UVs of one UV channel (plane, cube and LSCM unwrap,
 * alignment, move-to, spacing, transform, fit). A tool names the UVs it moves in UVIDs; before the
 * first execution the command keeps their positions in OriginalUVs, in the same order, and the
 * loops that use them in LoopIDs. Undo puts the original positions back. UpdateLoops marks those
 * loops for the next build, and PlaneUnwrap lays a face's UVs out on a plane.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class UVPositionCommand : UVEditorCommand
    {
        [field: SerializeField]
        public int UVChannel { get; set; }

        [field: SerializeField]
        public int[] UVIDs { get; set; }

        /// <summary>
        /// The positions of UVIDs before the first execution; OriginalUVs[i] belongs to UVIDs[i].
        /// </summary>
        [field: SerializeField]
        public Vector2[] OriginalUVs { get; set; }

        /// <summary>
        /// The loops of unwrapped faces that use one of UVIDs in UVChannel.
        /// </summary>
        [field: SerializeField]
        public int[] LoopIDs { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.UVs;

        public override void BackupData()
        {
            base.BackupData();
            if (OriginalUVs != null)
                return;

            UVIDs = UVIDs.Where(uvID => uvID != -1).ToArray(); // a face not unwrapped in UVChannel has no UV there
            OriginalUVs = UVIDs.Select(uvID => GetEdMesh().UVPool.GetUV(uvID)).ToArray();
            var loopIDs = new HashSet<int>();
            foreach (int uvID in UVIDs.Distinct())
            {
                new EdUVHelper(GetEdMesh(), uvID).AddAllLoopIDs(ref loopIDs, UVChannel);
            }
            LoopIDs = loopIDs.ToArray();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            for (int i = 0; i < UVIDs.Length; i++)
            {
                GetEdMesh().UVPool.SetUV(UVIDs[i], OriginalUVs[i]);
            }
            UpdateLoops();
        }

        protected void UpdateLoops()
        {
            GetEdMesh().MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.UVs);
        }

        /// <summary>
        /// Sets the UV of each loop of the face and its holes to its vertex's coordinates on the
        /// plane. A face that is not unwrapped in UVChannel has no UVs there and is left alone.
        /// </summary>
        protected void PlaneUnwrap(int faceID, PlaneEx plane)
        {
            if (!new EdFaceHelper(GetEdMesh(), faceID).GetUnwrappedChannel(UVChannel))
                return;

            foreach (int loopID in new FaceAndHoleLoopIter(GetEdMesh(), faceID))
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                GetEdMesh().UVPool.SetUV(loopHelper.GetUVID(UVChannel), plane.ToPlaneCoord(loopHelper.VertexPos));
            }
        }
    }
}
