/*
 * Reuses the inherited face-and-hole loop traversal but reports each visited loop's edge ID, read
 * from the loop pool, in place of the loop ID.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceAndHoleEdgeIter : FaceAndHoleElemIter
    {
        #region Constructor

        public FaceAndHoleEdgeIter(EdMesh inEdMesh, int inFaceID)
            : base(inEdMesh, inFaceID)
        {
        }

        #endregion

        protected override int GetCurrentElem()
        {
            return edMesh.LoopPool.GetEdgeID(currentLoopID);
        }
    }
}
