/*
 * Moves every UV in UVIDs to a single point, then updates the loops. The point is the first
 * original UV, the last one, or the center of their bounding box. With no original UVs the target
 * stays at the origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class UVMoveToCommand : UVPositionCommand
    {
        public enum UVMoveTarget
        {
            First,
            Last,
            Center
        }

        [field: SerializeField]
        public bool AdjacentCollapse { get; set; }

        [field: SerializeField]
        public UVMoveTarget AlignmentType { get; set; }

        private UVMoveToCommand()
        {
        }

        public UVMoveToCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inUVIDs, UVMoveTarget inAlignmentType)
        {
            // Checked first because the fallback below reads the modeler.
            ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));

            AlignmentType = inAlignmentType;
            // A null ID list falls back to the UVs currently selected in the modeler.
            UVIDs = inUVIDs != null ? inUVIDs.ToArray() : GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            Vector2 target = Vector2.zero;
            if (OriginalUVs.Length != 0)
            {
                if (AlignmentType == UVMoveTarget.First)
                {
                    target = OriginalUVs.First();
                }
                else if (AlignmentType == UVMoveTarget.Last)
                {
                    target = OriginalUVs.Last();
                }
                else if (AlignmentType == UVMoveTarget.Center)
                {
                    // Uses the bounding-box center, not the average. Example: UVs (0,0), (1,0),
                    // (1,1) and (1,0.5) give (0.5, 0.5), while their mean is (0.75, 0.375).
                    AABB aabb = new AABB();
                    aabb.Reset();

                    for (var i = 0; i < OriginalUVs.Length; i++)
                    {
                        var eachUV = OriginalUVs[i];
                        aabb.Add(eachUV);
                    }

                    target = aabb.GetCenter();
                }
            }

            for (var index = 0; index < UVIDs.Length; index++)
            {
                // Every UV gets the same target, so the listed UVs collapse onto one point.
                GetEdMesh().UVPool.SetUV(UVIDs[index], target);
            }

            UpdateLoops();
        }
    }
}
