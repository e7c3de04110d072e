/*
 * Base for face UV parameter commands, keyed by FaceIDs. It backs up the face UV pool entries
 * before running and restores them on undo. After either step it marks the faces and their loops
 * so the mesh cache rebuilds UVs.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public abstract class UVParamCommand : ExtraPoolCommand<EdFaceUVParamPool, EdFaceUVParam>
    {
        [SerializeField]
        public int[] FaceIDs;

        protected override int[] KeyIDs => FaceIDs;

        public override EdBuildHint BuildHint
        {
            get { return EdBuildHint.UVs; }
        }

        public override void BackupData()
        {
            base.BackupData();
            BackupExtraPoolData();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            UndoExtraPoolData();
            UpdateHint();
        }

        /// <summary>
        /// Marks every hint on each face and the UV hint on each loop of its outer boundary. Both
        /// execute and undo call it, so the cache sees changes in either direction.
        /// </summary>
        protected void UpdateHint()
        {
            EdMeshCache meshCache = GetEdMesh().MeshCache;
            for (int i = 0; i < FaceIDs.Length; i++)
            {
                meshCache.MarkHintFace(FaceIDs[i], EdFaceHint.All);
                foreach (int loopId in new FaceLoopIter(GetEdMesh(), FaceIDs[i], false))
                {
                    meshCache.MarkHintLoop(loopId, EdLoopHint.UVs);
                }
            }
        }
        
    }
}
