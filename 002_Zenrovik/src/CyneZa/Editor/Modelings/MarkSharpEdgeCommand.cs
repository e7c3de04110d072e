/*
 * Sets or clears the Sharp flag on each edge in EdgeIDs within the edge extra pool, depending on
 * isMarkSharpEdge.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public class MarkSharpEdgeCommand : EdgeFlagCommand
    {
        [SerializeField]
        public bool isMarkSharpEdge = true;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var pool = GetPool();

            // 조건에 맞는 엣지를 벤트로 마포
            for (int i = 0; i < EdgeIDs.Length; i++)
            {
                var edgeID = pool.GetExtraID(EdgeIDs[i]);
                // -1 means the edge has no entry. One is created even when clearing, and it is
                // then removed below if it ends up with no flags.
                if(edgeID == -1)
                {
                    edgeID = pool.IssueID();
                    pool.SetEdgeID(edgeID, EdgeIDs[i]);
                }

                if (isMarkSharpEdge)
                {
                    pool.MarkFlag(edgeID, EdgeFlag.Sharp);
                }
                else
                {
                    pool.UnmarkFlag(edgeID, EdgeFlag.Sharp);
                    // The entry is dropped once no flag remains, so an edge whose flags are all
                    // cleared keeps no pool entry.
                    if (pool.GetFlag(edgeID) == EdgeFlag.None)
                    {
                        pool.KillExtraID(edgeID);
                    }
                }
            }
        }
    }
}
