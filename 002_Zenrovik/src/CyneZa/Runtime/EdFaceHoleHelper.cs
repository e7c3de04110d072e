/*
 * Pairs a mesh with a face hole ID in a small value type. Its accessors read and write that hole's
 * fields in the mesh's FaceHolePool: its face, its entry loop, and its next and previous hole
 * links. It holds no hole data itself, so every call reflects the pool's current state, and all
 * copies of the struct address the same hole.
 */
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public struct EdFaceHoleHelper
    {
        private readonly EdMesh edMesh;

        private readonly int holeID;

        public EdMesh GetEdMesh()
        {
            return edMesh;
        }

        public int GetID()
        {
            return holeID;
        }

        public EdFaceHoleHelper(EdMesh inEdMesh, int inHoleID)
        {
            edMesh = inEdMesh;
            holeID = inHoleID;
        }

        /// <summary>
        /// Asks the pool each time, so a helper can still exist after the hole it names is gone.
        /// </summary>
        public bool IsAlive => GetEdMesh().FaceHolePool.IsAlive(GetID());

        public EdFaceHole GetFaceHole()
        {
            return GetEdMesh().GetFaceHole(GetID());
        }

        public void SetFaceID(int faceID)
        {
            GetEdMesh().FaceHolePool.SetFaceID(GetID(), faceID);
        }

        public int GetFaceID()
        {
            return GetEdMesh().FaceHolePool.GetFaceID(GetID());
        }

        public void SetEntryLoopID(int entryLoopID)
        {
            GetEdMesh().FaceHolePool.SetEntryLoopID(GetID(), entryLoopID);
        }

        public int GetEntryLoopID()
        {
            return GetEdMesh().FaceHolePool.GetEntryLoopID(GetID());
        }

        /// <summary>
        /// Sets only this hole's link; the matching prev link on the other hole has to be set by a
        /// separate call.
        /// </summary>
        public void SetNextHoleID(int holeID)
        {
            GetEdMesh().FaceHolePool.SetNextHoleID(GetID(), holeID);
        }

        public int GetNextHoleID()
        {
            return GetEdMesh().FaceHolePool.GetNextHoleID(GetID());
        }

        public void SetPrevHoleID(int holeID)
        {
            GetEdMesh().FaceHolePool.SetPrevHoleID(GetID(), holeID);
        }

        public int GetPrevHoleID()
        {
            return GetEdMesh().FaceHolePool.GetPrevHoleID(GetID());
        }

        public override string ToString()
        {
            return GetEdMesh().GetFaceHole(GetID()).ToString();
        }
    }
}
