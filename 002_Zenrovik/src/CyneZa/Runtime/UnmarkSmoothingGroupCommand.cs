/*
 * A smoothing-group command whose SetSmoothingMask asks the EdMesh face pool to unmark
 * SmoothingGroupMask on each face in FaceIDs; the rest of its behaviour comes from
 * SmoothingGroupCommand.
 */
namespace Zenrovik.CyneZa.Runtime
{    
    public class UnmarkSmoothingGroupCommand : SmoothingGroupCommand
    {
        public UnmarkSmoothingGroupCommand()
        {
        }

        public UnmarkSmoothingGroupCommand(RenderableElemIDs inDeselectedElems, int mask) : base(inDeselectedElems, mask)
        {
        }

        protected override void SetSmoothingMask()
        {
            foreach (var faceID in FaceIDs)
            {
                // EdMesh 의 smoothing 마스크 정보를 업데이트하는 파트   
                GetEdMesh().FacePool.UnmarkSmoothingGroup(faceID, SmoothingGroupMask);
            }
        }
    }
}
