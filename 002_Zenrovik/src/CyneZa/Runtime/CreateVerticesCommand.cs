/*
 * An undoable command that adds one vertex to the modeler's EdMesh for each given position, with
 * an optional bone weight for each. Undo kills the new vertices, last first, so a redo issues the
 * same IDs again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    ///   <para>Create Vertices at Positions.</para>
    /// </summary>
    public class CreateVerticesCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public List<Vector3> Positions { get; set; }

        /// <summary>
        /// One bone weight per position; null keeps the mesh's default bind weight.
        /// </summary>
        [field: SerializeField]
        public List<BoneWeight> BoneWeights { get; set; }

        [field: SerializeField]
        public List<int> NewVertexIDs { get; private set; } = new List<int>();

        public CreateVerticesCommand()
        {
        }

        public CreateVerticesCommand(List<Vector3> inPositions, List<BoneWeight> inBoneWeights)
        {
            Positions = inPositions;
            BoneWeights = inBoneWeights;
        }

        public override EdBuildHint BuildHint
        {
            get
            {
                return EdBuildHint.All;
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            NewVertexIDs.Clear();
            for (int i = 0; i < Positions.Count; i++)
            {
                int newVertexID = GetEdMesh().CreateVertex(Positions[i]);
                if (BoneWeights != null && GetEdMesh().VertexPool.IsBoneWeightsBufferEnabled)
                {
                    GetEdMesh().VertexPool.SetBoneWeight(newVertexID, BoneWeights[i]);
                }
                NewVertexIDs.Add(newVertexID);
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            for (int i = NewVertexIDs.Count - 1; i >= 0; i--)
            {
                GetEdMesh().KillVertex(NewVertexIDs[i]);
            }
        }
    }
}
