using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVAutolayoutUnwrapCommand : UMXCompositeCommand
    {
        [field: SerializeField] public int[] FaceIDs { get; set; }
        [field: SerializeField] public int[] HistoryFaceIDs { get; set; }
        [field: SerializeField] public int MaterialIndex { get; set; }
        [field: SerializeField] public int UVChannel { get; set; }
        [field: SerializeField] public int[] PlacedFaceIDs { get; set; }

        public UVAutolayoutUnwrapCommand()
        {
        }

        public UVAutolayoutUnwrapCommand(CyneZaEditableMesh inModelerMesh, List<int> inFaceIDs, List<int> inHistoryFaceIDs, int inMaterialIndex)
        {
            ModelerMesh = inModelerMesh ?? throw new ArgumentNullException(nameof(inModelerMesh));
            FaceIDs = inFaceIDs.ToArray();
            HistoryFaceIDs = inHistoryFaceIDs.ToArray();
            // UVChannel is not set here; it stays 0 unless assigned before execution.
            MaterialIndex = inMaterialIndex;
        }

        protected override void ExecuteCommandsImpl()
        {
            var cancelCommand = new UVUnwrapCancelCommand(GetModeler(), null, UVChannel);
            // The cancel runs first, so the unwrapped-channel checks below see the channel as it
            // is after cancellation.
            ExecuteAndAddCommand(cancelCommand);
            var targetFaceIDs = new HashSet<int>(FaceIDs);
            var placedIDs = new HashSet<int>();
            // History faces that are not targets go first and keep their history order. Faces no
            // longer alive or not unwrapped on the channel are then removed.
            var placedFaceIDs = new List<int>(HistoryFaceIDs.Except(targetFaceIDs));
            placedFaceIDs.RemoveAll(a => !GetEdMesh().FacePool.IsAlive(a) || !GetEdMesh().FacePool.GetUnwrappedChannel(a, UVChannel));
            var placedFaceIDSet = new HashSet<int>(placedFaceIDs);
            // Appends every other face unwrapped on this channel with material MaterialIndex and
            // skips faces already listed, so each ID appears once.
            foreach (var id in new FaceIter(GetEdMesh()))
            {
                var face = new EdFaceHelper(GetEdMesh(), id);
                if (!face.GetUnwrappedChannel(UVChannel) || face.MatID != MaterialIndex)
                    continue;
                if (placedFaceIDSet.Contains(id))
                    continue;
                placedFaceIDs.Add(id);
                placedFaceIDSet.Add(id);
            }

            // Targets are unwrapped and then projected along their normals before placement, which
            // gives them the UVs the sew or fit steps below act on.
            var unwrapCommand = new UVUnwrapCommand(GetModeler(), targetFaceIDs, UVChannel, true);
            ExecuteAndAddCommand(unwrapCommand);
            var planeUnwrapCommand = new UVPlaneUnwrapCommand(GetModeler(), Matrix4x4.identity, targetFaceIDs, UVChannel,
                                                              UVPlaneUnwrapCommand.ProjectionAxis.Normal, true, false);
            ExecuteAndAddCommand(planeUnwrapCommand);

            // Each pass removes exactly one face from targetFaceIDs, so the loop runs once per
            // target.
            while (targetFaceIDs.Count > 0)
            {
                var targetID = -1;
                var targetEntryEdgeID = -1;
                var targetEntryLoopID = -1;
                var minIndex = int.MaxValue;
                // Looks for the target whose placed neighbour sits earliest in placedFaceIDs. A
                // neighbour counts only if it shares a vertex and one of its loops lies on an edge
                // of the target. Newly placed faces are inserted at index 0, so they win over
                // older ones. The strict < keeps the first candidate found on ties.
                foreach (var targetFaceID in targetFaceIDs)
                {
                    var targetFace = new EdFaceHelper(GetEdMesh(), targetFaceID);
                    targetFace.GatherAllVerticesAdjacentFaceIDs(out var adjacentIDSet);
                    adjacentIDSet.IntersectWith(placedFaceIDSet);
                    if (adjacentIDSet.Count > 0)
                    {
                        var targetEdgeIDSet = new HashSet<int>();
                        foreach (var edgeID in new FaceEdgeIter(GetEdMesh(), targetFace.GetID()))
                            targetEdgeIDSet.Add(edgeID);
                        foreach (var placedID in adjacentIDSet)
                        {
                            var index = placedFaceIDs.IndexOf(placedID);
                            if (index != -1 && index < minIndex)
                            {
                                foreach (var loopID in new FaceLoopIter(GetEdMesh(), placedID))
                                {
                                    var edgeID = GetEdMesh().LoopPool.GetEdgeID(loopID);
                                    if (targetEdgeIDSet.Contains(edgeID))
                                    {
                                        targetEntryLoopID = loopID;
                                        targetEntryEdgeID = edgeID;
                                        targetID = targetFaceID;
                                        minIndex = index;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                if (targetID != -1)
                {
                    // Finds the target's loop on the shared edge, hole loops included, and sews it
                    // to the placed face's loop on that same edge.
                    foreach (var targetLoopID in new FaceAndHoleLoopIter(GetEdMesh(), targetID))
                    {
                        if (targetEntryEdgeID != GetEdMesh().LoopPool.GetEdgeID(targetLoopID))
                            continue;
                        var moveVerticesCommand = new UVMoveSewCommand(new[] { targetLoopID }, new[] { targetEntryLoopID }, UVChannel)
                                                  { ModelerMesh = GetModeler() };
                        ExecuteAndAddCommand(moveVerticesCommand);
                        break;
                    }
                }
                else
                {
                    //NOTICE: Error case : No adjacent faces between target object and the placed objects
                    targetID = targetFaceIDs.First();
                    // Fallback: measures the first target's UV bounds on this channel, then fits
                    // the face into a box anchored at the origin.
                    var placedBoundBox = new AABB();
                    placedBoundBox.Reset();
                    foreach (var loopID in new FaceLoopIter(GetEdMesh(), targetID))
                        placedBoundBox.Add(GetEdMesh().UVPool.GetUV(GetEdMesh().LoopPool.GetMultiUVChannelUVID(loopID, UVChannel)));

                    var placedBoundSize = placedBoundBox.GetSize();
                    Vector3 refSize;
                    // Keeps the aspect ratio and scales the longer side to 1. Bounds of 4 by 2
                    // give (1, 0.5, 0) and 2 by 4 give (0.5, 1, 0). Equal sides, zero included,
                    // give (1, 1, 0) with no division.
                    if (placedBoundSize.x > placedBoundSize.y)
                        refSize = new Vector3(1, placedBoundSize.y / placedBoundSize.x, 0);
                    else if (placedBoundSize.x < placedBoundSize.y)
                        refSize = new Vector3(placedBoundSize.x / placedBoundSize.y, 1, 0);
                    else
                    {
                        refSize = Vector3.one;
                        refSize.z = 0;
                    }
                    AABB placedBB = new AABB(Vector3.zero, refSize);
                    var fitCommand = new UVFitBoundaryCommand(GetModeler(), placedBB, new HashSet<int> { targetID }, UVChannel, false);
                    ExecuteAndAddCommand(fitCommand);
                }
                // The placed face joins the adjacency set and moves to index 0, which makes it the
                // preferred anchor in the next pass.
                targetFaceIDs.Remove(targetID);
                placedFaceIDSet.Add(targetID);
                placedFaceIDs.Insert(0, targetID);
                placedIDs.Add(targetID);
            }
            // Lists every target laid out, in HashSet enumeration order.
            PlacedFaceIDs = placedIDs.ToArray();
        }
    }
}
