/*
 * Sets the smoothing group mask on each selected face, using the inherited FaceIDs and
 * SmoothingGroupMask that the second constructor hands to the base class.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public class MarkSmoothingGroupCommand : SmoothingGroupCommand
    {
        protected override void SetSmoothingMask()
        {
            foreach (var faceID in FaceIDs)
            {
                this.GetEdMesh().FacePool.MarkSmoothingGroup(faceID, this.SmoothingGroupMask);
            }
        }

        public MarkSmoothingGroupCommand()
        {
        }

        public MarkSmoothingGroupCommand(RenderableElemIDs inSelectedElems, int mask)
            : base(inSelectedElems, mask)
        {
        }
    }
}
