/*
 * Enumerates the faces next to a face by walking the radial cycle of the edge under each of its
 * loops, starting at the entry loop, and reporting each radial loop's face as Current.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceGrowTracker : UMXTracker
    {
        private readonly int initLoopID     = -1;
        private          int currentLoopID  = -1;
        private          int currentRadialID = -1;
        private          int initRadialID   = -1;

        public FaceGrowTracker(EdMesh inEdMesh, int inFaceID) : base(inEdMesh, inFaceID)
        {
            var helper = new EdFaceHelper(edMesh, inFaceID);
            currentLoopID = initRadialID = currentRadialID = initLoopID = helper.EntryLoopID;
        }

        protected override bool StepNext()
        {
            // When the cycle returns to its start, a loop of this face, the walk moves to the
            // face's next loop and steps again; it ends with false back at the entry loop. A face
            // sharing several edges is reported once per shared edge.
            currentRadialID = edMesh.LoopPool.GetRadialNextID(currentRadialID);

            Current = edMesh.LoopPool.GetFaceID(currentRadialID);
            if (currentRadialID == initRadialID)
            {
                currentLoopID = currentRadialID = initRadialID = edMesh.LoopPool.GetLoopNextID(currentLoopID);
                if (currentLoopID == initLoopID)
                {
                    return false;
                }

                return StepNext();
            }

            return true;
        }
    }
}
