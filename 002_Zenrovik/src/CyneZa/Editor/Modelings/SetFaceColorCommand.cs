/*
 * Sets one color on every face in FaceIDs, adding a pool entry for faces that lack one, then flags
 * each face and its loops in the mesh cache.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public class SetFaceColorCommand : FaceColorCommand
    {
        [SerializeField] public Color32 Color;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            EdFaceColorPool pool = GetPool();
            EdMeshCache meshCache = GetEdMesh().MeshCache;

            for (int i = 0; i < FaceIDs.Length; i++)
            {
                int extraID = pool.GetExtraID(FaceIDs[i]);

                // A result of -1 means the face has no pool entry yet, so a new ID is issued and
                // bound to that face.
                if (extraID == -1)
                {
                    extraID = pool.IssueID();
                    pool.SetFaceID(extraID, FaceIDs[i]);
                    pool.SetColor(extraID, Color);
                }
                pool.SetColor(extraID, Color);

                meshCache.MarkHintFace(FaceIDs[i], EdFaceHint.All);
                // Each loop of the face gets the Colors hint, not only the face itself.
                var loopIter = new FaceLoopIter(GetEdMesh(), FaceIDs[i], false);
                foreach (var loopIndex in loopIter)
                {
                    meshCache.MarkHintLoop(loopIndex, EdLoopHint.Colors);
                }
            }
        }
    }
}
