/*
 * Aligns the selected UVs of one channel along X, Y or both, to the min, center or max of their
 * combined bounding box. Auto picks the box's shorter side. NotBreakFace groups the selected loops
 * into UV-connected islands and shifts each island rigidly. AdjacentCollapse groups loops the same
 * way, with slightly different connectivity, and snaps every UV at both ends of each loop onto the
 * alignment point. With neither flag set, each selected UV is snapped individually, starting from
 * its original position. The base class's UVIDs, OriginalUVs and LoopIDs supply the inputs, and
 * UpdateLoops runs after any of the three paths.
 */
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVAutoAlignmentCommand : UVPositionCommand
    {
        [field: SerializeField]
        public bool NotBreakFace { get; set; }

        [field: SerializeField]
        public bool AdjacentCollapse { get; set; }

        [field: SerializeField]
        public UVAlignmentCommand.UVAlignmentAxis AlignmentAxis { get; set; }

        [field: SerializeField] 
        public UVAlignmentCommand.UVAlignmentType AlignmentType { get; set; }
        
        /// <summary>
        /// Leaves every property at its default and ModelerMesh unset.
        /// </summary>
        private UVAutoAlignmentCommand()
        {
        }

        public UVAutoAlignmentCommand(CyneZaEditableMesh modelerMesh, int uvChannel, bool inAdjacentCollapse,
            bool inNotBreakFace, UVAlignmentCommand.UVAlignmentAxis inAlignmentAxis, UVAlignmentCommand.UVAlignmentType inAlignmentType)
        {
            ModelerMesh = modelerMesh ?? throw new System.ArgumentNullException(nameof(modelerMesh));
            NotBreakFace = inNotBreakFace;
            AdjacentCollapse = inAdjacentCollapse;
            AlignmentAxis = inAlignmentAxis;
            AlignmentType = inAlignmentType;
            UVChannel = uvChannel;
            // The selection is captured once, at construction, so later selection changes do not
            // alter what this command aligns.
            UVIDs = GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            Vector2 selectionAlignmentPoint = Vector2.zero;
            AABB selectionAABB = new AABB();
            selectionAABB.Reset();
            // The selection box is built from OriginalUVs, not from the current UVs. OriginalUVs
            // is indexed in step with UVIDs in the simple path below, so the two arrays must have
            // the same length.
            for (int index = 0; index < OriginalUVs.Length; index++) selectionAABB.Add(OriginalUVs[index]);
            switch (AlignmentType)
            {
                case UVAlignmentCommand.UVAlignmentType.Min:
                    selectionAlignmentPoint = selectionAABB.Min;
                    break;
                case UVAlignmentCommand.UVAlignmentType.Center:
                    selectionAlignmentPoint = selectionAABB.GetCenter();
                    break;
                case UVAlignmentCommand.UVAlignmentType.Max:
                    selectionAlignmentPoint = selectionAABB.Max;
                    break;
            }
            UVAlignmentCommand.UVAlignmentAxis selectionAlignmentAxis = AlignmentAxis;
            if (AlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.Auto)
            {
                var size = selectionAABB.GetSize();
                // The axis is chosen against the longer side. For example, a box 0.8 wide and 0.2
                // tall chooses Y, so every UV ends up on one horizontal line.
                if (size.x > size.y) selectionAlignmentAxis = UVAlignmentCommand.UVAlignmentAxis.Y;
                else selectionAlignmentAxis = UVAlignmentCommand.UVAlignmentAxis.X;
            }

            if (NotBreakFace)
            {
                // Flood fill: start from any remaining selected loop and repeatedly add selected
                // loops that share a UV with a group member or with that member's previous loop.
                // Each finished group becomes an island, and groups are only joined through
                // selected loops.
                HashSet<int> selectedLoopSet = new HashSet<int>(LoopIDs);
                while (selectedLoopSet.Count > 0)
                {
                    HashSet<int> uvLoopSet = new HashSet<int>();
                    int currentLoopID = selectedLoopSet.First();
                    uvLoopSet.Add(currentLoopID);
                    selectedLoopSet.Remove(currentLoopID);
                    while (selectedLoopSet.Count > 0)
                    {
                        HashSet<int> newLoopSet = new HashSet<int>();
                        foreach (var loopID in uvLoopSet)
                        {
                            EdLoopHelper eh = new EdLoopHelper(GetEdMesh(), loopID);
                            EdUVHelper uvh = new EdUVHelper(GetEdMesh(), eh.GetUVID(UVChannel));
                            EdUVHelper prevUVh = new EdUVHelper(GetEdMesh(), eh.GetPrevLoopUVID(UVChannel));
                            uvh.AddAllLoopIDs(ref newLoopSet, UVChannel);
                            prevUVh.AddAllLoopIDs(ref newLoopSet, UVChannel);
                        }
                        // Restricting growth to loops not yet grouped keeps islands inside the
                        // selection. Because selectedLoopSet strictly shrinks on each pass, the
                        // fill terminates.
                        newLoopSet.IntersectWith(selectedLoopSet);
                        if (newLoopSet.Count <= 0) break;
                        uvLoopSet.UnionWith(newLoopSet);
                        selectedLoopSet.ExceptWith(newLoopSet);
                    }

                    {
                        HashSet<int> uvIDSet = new HashSet<int>();
                        AABB uvAABB = new AABB();
                        uvAABB.Reset();
                        foreach (var loopID in uvLoopSet)
                        {
                            EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                            // Collecting UV IDs in a set means a UV shared by several loops is
                            // moved once, not once per loop.
                            uvIDSet.Add(loopHelper.GetUVID(UVChannel));
                            uvAABB.Add(loopHelper.GetUV(UVChannel));
                        }

                        Vector2 delta = Vector2.zero;
                        switch (AlignmentType)
                        {
                            case UVAlignmentCommand.UVAlignmentType.Min:
                                // Example: a selection min of (0.1, 0.3) and an island min of
                                // (0.4, 0.5) give a delta of (-0.3, -0.2). With axis X, the whole
                                // island shifts by -0.3 in x only, keeping its shape.
                                delta = selectionAlignmentPoint - (Vector2)uvAABB.Min;
                                break;
                            case UVAlignmentCommand.UVAlignmentType.Center:
                                delta = selectionAlignmentPoint - (Vector2)uvAABB.GetCenter();
                                break;
                            case UVAlignmentCommand.UVAlignmentType.Max:
                                delta = selectionAlignmentPoint - (Vector2)uvAABB.Max;
                                break;
                        }

                        foreach (var uvID in uvIDSet)
                        {
                            EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), uvID);
                            var stackuv = uvHelper.UV;
                            // Only the chosen axis component of the delta is applied. Any axis
                            // value other than X or Y moves the island on both axes.
                            if (selectionAlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.X)
                                stackuv.x += delta.x;
                            else if (selectionAlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.Y)
                                stackuv.y += delta.y;
                            else
                                stackuv += delta;
                            uvHelper.UV = stackuv;
                        }
                    }
                }
            }
            else if (AdjacentCollapse)
            {
                HashSet<int> selectedLoopSet = new HashSet<int>(LoopIDs);
                while (selectedLoopSet.Count > 0)
                {
                    HashSet<int> uvLoopSet = new HashSet<int>();
                    int currentLoopID = selectedLoopSet.First();
                    uvLoopSet.Add(currentLoopID);
                    selectedLoopSet.Remove(currentLoopID);
                    while (selectedLoopSet.Count > 0)
                    {
                        HashSet<int> newLoopSet = new HashSet<int>();
                        foreach (var loopID in uvLoopSet)
                        {
                            EdLoopHelper eh = new EdLoopHelper(GetEdMesh(), loopID);
                            EdUVHelper uvh = new EdUVHelper(GetEdMesh(), eh.GetUVID(UVChannel));
                            EdUVHelper prevUVh = new EdUVHelper(GetEdMesh(), eh.GetPrevLoopUVID(UVChannel));
                            // Unlike the NotBreakFace fill, the loop's own UV contributes through
                            // AddAllPrevUVLoopIDs rather than AddAllLoopIDs.
                            uvh.AddAllPrevUVLoopIDs(ref newLoopSet);
                            prevUVh.AddAllLoopIDs(ref newLoopSet, UVChannel);
                        }
                        newLoopSet.IntersectWith(selectedLoopSet);
                        if (newLoopSet.Count <= 0) break;
                        uvLoopSet.UnionWith(newLoopSet);
                        selectedLoopSet.ExceptWith(newLoopSet);
                    }

                    {
                        HashSet<int> uvIDSet = new HashSet<int>();
                        AABB uvAABB = new AABB();
                        uvAABB.Reset();
                        foreach (var loopID in uvLoopSet)
                        {
                            EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                            uvIDSet.Add(loopHelper.GetUVID(UVChannel));
                            // The previous loop's UV is collected too, so both ends of each loop's
                            // edge are snapped and included in the group's box.
                            uvIDSet.Add(loopHelper.GetPrevLoopUVID(UVChannel));
                            uvAABB.Add(loopHelper.GetUV(UVChannel));
                            uvAABB.Add(loopHelper.GetPrevLoopUV(UVChannel));
                        }

                        // Under Auto, each group uses its own box center and its own shorter-side
                        // axis, overriding the selection-wide point. AlignmentType then has no
                        // effect on this path.
                        if (AlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.Auto)
                        {
                            var size = uvAABB.GetSize();
                            selectionAlignmentPoint = uvAABB.GetCenter();
                            if (size.x > size.y) selectionAlignmentAxis = UVAlignmentCommand.UVAlignmentAxis.Y;
                            else selectionAlignmentAxis = UVAlignmentCommand.UVAlignmentAxis.X;
                        }
                        foreach (var uvID in uvIDSet)
                        {
                            EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), uvID);
                            var stackuv = uvHelper.UV;
                            // Unlike NotBreakFace, this path overwrites the coordinate, so every
                            // UV in the group collapses onto one line or, for a non-X/Y axis, one
                            // point.
                            if (selectionAlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.X)
                                stackuv.x = selectionAlignmentPoint.x;
                            else if (selectionAlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.Y)
                                stackuv.y = selectionAlignmentPoint.y;
                            else 
                                stackuv = selectionAlignmentPoint;
                            uvHelper.UV = stackuv;
                        }
                    }
                }
            }
            else
            {
                //단순 정렬
                for (int index = 0; index < UVIDs.Length; index++)
                {
                    EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), UVIDs[index]);
                    // Starting from OriginalUVs rather than the current UV makes repeated
                    // execution give the same result.
                    var stackuv = OriginalUVs[index];
                    if (selectionAlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.X)
                        stackuv.x = selectionAlignmentPoint.x;
                    else if (selectionAlignmentAxis == UVAlignmentCommand.UVAlignmentAxis.Y)
                        stackuv.y = selectionAlignmentPoint.y;
                    else 
                        stackuv = selectionAlignmentPoint;
                    uvHelper.UV = stackuv;
                }
            }

            UpdateLoops();
        }
    }
}
