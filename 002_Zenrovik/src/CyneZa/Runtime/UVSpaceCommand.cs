/*
 * Spreads selected UVs evenly along one axis. They are ordered by their original coordinate on
 * that axis, and that coordinate is set to equal steps across the bounding box of the originals.
 * The other coordinate keeps its original value. UV ids come from the caller or from the current
 * selection, and the UV channel always comes from the selection.
 */
using System;
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVSpaceCommand : UVPositionCommand
    {
        [field: UnityEngine.SerializeField]
        public UVSpaceAxis AlignmentAxis { get; set; }

        private UVSpaceCommand()
        {
        }

        public UVSpaceCommand(CyneZaEditableMesh modelerMesh, List<int> inUVIDs, UVSpaceAxis inAlignmentAxis)
        {
            ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
            this.AlignmentAxis = inAlignmentAxis;
            UVChannel = GetModeler().GetSelection().UVChannel;
            if (inUVIDs != null)
            {
                UVIDs = inUVIDs.ToArray();
            }
            else
            {
                UVIDs = GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // Needs at least three UVs; smaller sets are left unchanged.
            if (UVIDs.Length < 3)
                return;

            List<int> indexes = new List<int>(UVIDs.Length);
            for (int i = 0; i < UVIDs.Length; i++)
            {
                indexes.Add(i);
            }

            // Sorting positions rather than UVs keeps each position paired with its UV id and
            // original UV.
            if (AlignmentAxis == UVSpaceAxis.X)
                indexes.Sort((a, b) => OriginalUVs[a].x.CompareTo(OriginalUVs[b].x));
            else
                indexes.Sort((a, b) => OriginalUVs[a].y.CompareTo(OriginalUVs[b].y));

            AABB aabb = new AABB();
            aabb.Reset();
            for (int i = 0; i < OriginalUVs.Length; i++)
            {
                aabb.Add(OriginalUVs[i]);
            }

            float min = 0.0f;
            float term = 0.0f;
            if (AlignmentAxis == UVSpaceAxis.X)
            {
                min = aabb.Min.x;
                // The step is the box size divided by count - 1, so the first sorted UV lands on
                // the minimum and the last on the maximum. For example, x values 0, 0.1 and 1
                // become 0, 0.5 and 1.
                term = aabb.GetSize().x / (indexes.Count - 1);
            }
            else
            {
                min = aabb.Min.y;
                term = aabb.GetSize().y / (indexes.Count - 1);
            }

            for (int i = 0; i < indexes.Count; i++)
            {
                var helper = new EdUVHelper(GetEdMesh(), UVIDs[indexes[i]]);

                var uv = OriginalUVs[indexes[i]];
                if (AlignmentAxis == UVSpaceAxis.X)
                {
                    uv.x = min + term * i;
                }
                else
                {
                    uv.y = min + term * i;
                }

                helper.UV = uv;
            }

            UpdateLoops();
        }

        public enum UVSpaceAxis
        {
            X,
            Y
        }
    }
}
