/*
 * Applies one FaceUVParam to every face in FaceIDs, creating a pool entry for any face that lacks
 * one, then marks those faces and their loops for a UV rebuild.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public class SetUVParamCommand : UVParamCommand
    {
        [SerializeField]
        public FaceUVParam UVParam;

        protected override void OnExecute(UMXCommandContext commandContext)
        {       
            UpdateFaceUVParam(UVParam, commandContext.IsRedoing);
        }

        /// <summary>
        /// On redo the stored UVParam is reused and the argument is ignored; on a first run the
        /// argument is stored first, so a later redo repeats the same value.
        /// </summary>
        public void UpdateFaceUVParam(FaceUVParam uvParam, bool isRedoing = false)
        {
            if (isRedoing == false)
            {
                UVParam = uvParam;
            }

            var pool = GetPool();

            for (int i = 0; i < FaceIDs.Length; i++)
            {
                var edgeID = pool.GetExtraID(FaceIDs[i]);
                // -1 means the face has no pool entry yet, so a new ID is issued and linked to it.
                if (edgeID == -1)
                {
                    edgeID = pool.IssueID();
                    pool.SetFaceID(edgeID, FaceIDs[i]);
                }

                pool.SetUVParam(edgeID, UVParam);
            }

            UpdateHint();
        }
    }
}
