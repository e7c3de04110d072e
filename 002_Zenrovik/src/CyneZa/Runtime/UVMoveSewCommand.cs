/*
 * Sews UV seams by pairing edges. Each target loop is matched to a move loop that spans the same
 * two mesh vertices, in either direction, and for which IsUVSharedLoop returns false. When the two
 * loops' faces lie in different UV islands, the move loop's whole island is rotated, scaled and
 * translated so its edge lands on the target edge. The UVs at both ends of both edges are then
 * merged. The transform and the merge run as child commands, so they are recorded within this
 * composite. Validation runs first, and any null array or dead loop stops the whole command.
 */
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVMoveSewCommand : UVEditorCompositeCommand
    {
        [field: SerializeField]
        public int[] MoveLoopIDs { get; set; }

        [field: SerializeField]
        public int[] TargetLoopIDs { get; set; }

        [field: SerializeField]
        public int UVChannel { get; set; }

        public UVMoveSewCommand() { }

        public UVMoveSewCommand(IEnumerable<int> inMoveLoop, IEnumerable<int> inTargetLoop, int uvChannel)
        {
            MoveLoopIDs = inMoveLoop.ToArray();
            TargetLoopIDs = inTargetLoop.ToArray();
            UVChannel = uvChannel;
        }

        /// <summary>
        /// Checks the arrays for null, then checks that every loop ID is alive. It logs and returns
        /// false at the first failure, so the command does nothing rather than working on part of
        /// the data.
        /// </summary>
        bool IsCheckValidLoops()
        {
            if (TargetLoopIDs == null)
            {
                UMLogger.Error($"'TargetLoopIDs' is null in '{nameof(UVMoveSewCommand)}'");
                return false;
            }

            if (MoveLoopIDs == null)
            {
                UMLogger.Error($"'MoveLoopIDs' is null in '{nameof(UVMoveSewCommand)}'");
                return false;
            }

            foreach (int targetLoopID in TargetLoopIDs)
            {
                if (!GetEdMesh().LoopPool.IsAlive(targetLoopID))
                {
                    UMLogger.Error($"'{nameof(targetLoopID)}.{targetLoopID}' is dead in '{nameof(UVMoveSewCommand)}'");
                    return false;
                }
            }

            foreach (int moveLoopID in MoveLoopIDs)
            {
                if (!GetEdMesh().LoopPool.IsAlive(moveLoopID))
                {
                    UMLogger.Error($"'{nameof(moveLoopID)}.{moveLoopID}' is dead in '{nameof(UVMoveSewCommand)}'");
                    return false;
                }
            }

            return true;
        }

        protected override void ExecuteCommandsImpl()
        {
            if (!IsCheckValidLoops())
                return;

            // Island IDs are refreshed once, before any GetUVIslandID or GetUVIslands query below.
            GetEdMesh().MeshCache.UpdateAllUVIslandNew();

            foreach (int targetLoopID in TargetLoopIDs)
            {
                // -1 marks that no move loop matched this target; the target is then skipped
                // entirely.
                int matchingLoopID = -1;

                EdLoopHelper currentTargetLoop = new EdLoopHelper(GetEdMesh(), targetLoopID);
                foreach (int moveLoopID in MoveLoopIDs)
                {
                    EdLoopHelper moveLoopHelper = new EdLoopHelper(GetEdMesh(), moveLoopID);

                    if (!moveLoopHelper.IsUVSharedLoop(ref currentTargetLoop, UVChannel))
                    {
                        // Two loops match when they connect the same vertex pair, in the same or
                        // the reverse direction. Example: a target loop at vertex 5 whose previous
                        // loop is at vertex 8 matches a move loop at 8 with previous 5 through the
                        // second clause. The first match found wins.
                        if ((moveLoopHelper.VertexID == currentTargetLoop.VertexID && moveLoopHelper.GetPrevLoopVertexID() == currentTargetLoop.GetPrevLoopVertexID()) ||
                            (moveLoopHelper.VertexID == currentTargetLoop.GetPrevLoopVertexID() && moveLoopHelper.GetPrevLoopVertexID() == currentTargetLoop.VertexID))
                        {
                            matchingLoopID = moveLoopHelper.GetID();
                            break;
                        }
                    }
                }

                if ( matchingLoopID != -1 )
                {
                    EdLoopHelper matchingLoop = new EdLoopHelper(GetEdMesh(), matchingLoopID);
                    EdFaceHelper matchingLoopFace = new EdFaceHelper(GetEdMesh(), matchingLoop.FaceID);
                    EdFaceHelper targetFace = new EdFaceHelper(GetEdMesh(), currentTargetLoop.FaceID);

                    // Move if UV Islands are different.
                    if (matchingLoopFace.GetUVIslandID(UVChannel) != targetFace.GetUVIslandID(UVChannel))
                    {
                        // The island is taken from the matching loop's face, so every UV of every
                        // face in that island moves together.
                        IList<int> sourceUVIsland = GetEdMesh().MeshCache.GetUVIslands(GetEdMesh(), matchingLoopFace.GetUVIslandID(UVChannel));

                        Vector2 moveSourceOrigin;
                        Vector2 moveSourceBase;
                        Vector2 moveTargetOrigin;
                        Vector2 moveTargetBase;

                        // A set collects the island's UVs, so a UV shared by several faces is
                        // transformed only once.
                        HashSet<int> sourceUVs = new HashSet<int>();
                        foreach (int faceID in sourceUVIsland)
                        {
                            EdFaceHelper face = new EdFaceHelper(GetEdMesh(), faceID);
                            sourceUVs.UnionWith(face.GetUVList(UVChannel));
                        }

                        // Orders the endpoints so that origin and base refer to the same mesh
                        // vertices on both edges. In the reversed example (target at 5 with
                        // previous 8, matching loop at 8 with previous 5), both origins are UVs at
                        // vertex 8 and both bases are UVs at vertex 5.
                        if (matchingLoop.VertexID == currentTargetLoop.VertexID)
                        {
                            moveSourceOrigin = matchingLoop.GetPrevUV(UVChannel);
                            moveSourceBase = matchingLoop.GetUV(UVChannel);
                            moveTargetOrigin = currentTargetLoop.GetPrevUV(UVChannel);
                            moveTargetBase = currentTargetLoop.GetUV(UVChannel);
                        }
                        else
                        {
                            // Debug.Assert only checks in development builds; otherwise execution
                            // goes on with the reversed assignment.
                            UnityEngine.Debug.Assert(matchingLoop.GetPrevLoopVertexID() == currentTargetLoop.VertexID, "Wrong Loop Pair");
                            moveSourceOrigin = matchingLoop.GetUV(UVChannel);
                            moveSourceBase = matchingLoop.GetPrevUV(UVChannel);
                            moveTargetOrigin = currentTargetLoop.GetPrevUV(UVChannel);
                            moveTargetBase = currentTargetLoop.GetUV(UVChannel);
                        }

                        UVTransformCommand uvTransformCommand = new UVTransformCommand(GetModeler(), sourceUVs);
                        // Makes the transform map the source segment (origin to base) onto the
                        // target segment, pivoting on the source origin.
                        uvTransformCommand.SetMatchingVector(moveSourceOrigin, moveSourceBase, moveTargetOrigin, moveTargetBase);
                        ExecuteAndAddCommand(uvTransformCommand);
                    }

                    // Merge( Sew )
                    List<int> mergeUVIDs = new List<int>();
                    // The merge runs whether or not the island was moved, so loops that are
                    // already in the same island are still sewn.
                    mergeUVIDs.Add(currentTargetLoop.GetUVID(UVChannel));
                    mergeUVIDs.Add(currentTargetLoop.GetPrevLoopUVID(UVChannel));
                    mergeUVIDs.Add(matchingLoop.GetUVID(UVChannel));
                    mergeUVIDs.Add(matchingLoop.GetPrevLoopUVID(UVChannel));

                    ExecuteAndAddCommand(new MergeUVCommand(mergeUVIDs) { ModelerMesh = GetModeler() });
                }
            }
        }
    }
}
