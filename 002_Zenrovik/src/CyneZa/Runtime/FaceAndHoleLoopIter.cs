/*
 * Iterator over a face and its holes whose current element is the loop ID tracked by
 * FaceAndHoleElemIter.
 */
using UnityEngine;


namespace Zenrovik.CyneZa.Runtime
{
    public class FaceAndHoleLoopIter : FaceAndHoleElemIter
    {
        public FaceAndHoleLoopIter(EdMesh inEdMesh, int inFaceID)
            : base(inEdMesh, inFaceID)
        {
        }

        protected override int GetCurrentElem()
        {
            return currentLoopID;
        }
    }
}
