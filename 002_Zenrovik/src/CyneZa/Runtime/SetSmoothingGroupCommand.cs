/*
 * Assigns SmoothingGroupMask as the smoothing group of each face in FaceIDs. Both come from the
 * base class, which the second constructor fills from a selection and a mask.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class SetSmoothingGroupCommand : SmoothingGroupCommand
    {
        protected override void SetSmoothingMask()
        {
            foreach (var id in FaceIDs)
                GetEdMesh().FacePool.SetSmoothingGroup(id, SmoothingGroupMask);
        }

        public SetSmoothingGroupCommand()
        {
        }

        public SetSmoothingGroupCommand(RenderableElemIDs inSelectedElems, int mask)
            : base(inSelectedElems, mask)
        {
        }
    }
}
