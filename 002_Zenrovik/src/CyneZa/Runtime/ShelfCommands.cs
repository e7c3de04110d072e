/*
 * Holds two mesh-editing commands. ColorBrushCommand gathers vertex colors through Assign, which
 * also flags the shelf's ModifyElement stage; when that stage runs, it writes each pending color
 * into the vertex pool. UVFitBoundaryCommand collects the distinct UV IDs of the selected faces'
 * loops on one channel, then moves them so their bounding box lands in UVBoundary. CalculateCells
 * separately lays out a grid of inset cells in the unit square.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ColorBrushCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        /// <summary>
        /// Pending colors keyed by vertex ID; assigning an ID again overwrites its earlier color.
        /// </summary>
        private Dictionary<int, Color> VertexIDs { get; set; } = new Dictionary<int, Color>();

        bool IEdMeshShelfExecutor.IsShelfOnly => true;

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            
        }

        void IEdMeshShelfExecutor.KillElement()
        {
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
            UpdateColor();
        }

        /// <summary>
        /// For each vertex, BackupVertex runs before SetColor and RecordVertex runs after it, so
        /// those calls see the vertex before and after its color changes.
        /// </summary>
        private void UpdateColor()
        {
            var shelf = GetShelf();
            var pool = shelf.GetEdMesh().VertexPool;

            foreach (var kv in VertexIDs)
            {
                shelf.BackupVertex(kv.Key);
                pool.SetColor(kv.Key, kv.Value);
                shelf.RecordVertex(kv.Key);
            }

            // Clearing means each assigned batch is applied once; a later ModifyElement with no
            // new Assign writes nothing.
            VertexIDs.Clear();
        }

        /// <summary>
        /// A null or empty sequence returns without flagging the shelf stage. Duplicate IDs
        /// collapse into one entry.
        /// </summary>
        public void Assign(IEnumerable<int> inNewVerticesID, Color inNewVerticesColor)
        {
            if (inNewVerticesID == null || inNewVerticesID.Count() == 0)
            {
                return;
            }

            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);

            foreach (var ID in inNewVerticesID)
            {
                VertexIDs[ID] = inNewVerticesColor;
            }
        }

        /// <summary>
        /// Colors are paired with IDs by position, so the two sequences must be the same length and
        /// in the same order.
        /// </summary>
        public void Assign(IEnumerable<int> inNewVerticesID, IEnumerable<Color> inNewVerticesColor)
        {
            if (inNewVerticesID == null || inNewVerticesID.Count() == 0)
            {
                return;
            }

            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);

            Debug.Assert(inNewVerticesID.Count() == inNewVerticesColor.Count());

            int count = inNewVerticesID.Count();
            for (int i = 0; i < count; i++)
            {
                VertexIDs[inNewVerticesID.ElementAt(i)] = inNewVerticesColor.ElementAt(i);
            }
        }
    }

    public class UVFitBoundaryCommand : UVPositionCommand
    {
        [field: SerializeField]
        public AABB UVBoundary { get; set; }
        [field: SerializeField]
        public int[] SelectedFaceIDs { get; set; }
        [field: SerializeField]
        public bool UVFitFull { get; set; }

        private UVFitBoundaryCommand()
        {
        }

        /// <summary>
        /// Distinct keeps a UV that several selected loops share to one entry, so it is moved only
        /// once.
        /// </summary>
        public UVFitBoundaryCommand(CyneZaEditableMesh modelerMesh, AABB inUVBoundary, IEnumerable<int> inFaceIDs, int uvChannel, bool uvFitFull = false)
        {
            UVChannel = uvChannel;
            UVBoundary = inUVBoundary;
            ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
            SelectedFaceIDs = inFaceIDs.ToArray();

            var helper = new EdMeshHelper(GetEdMesh());
            helper.FindAllLoops(SelectedFaceIDs, out var hFaceIDs, out var loopIDs);
            UVIDs = loopIDs.Select(a => GetEdMesh().LoopPool.GetMultiUVChannelUVID(a, UVChannel)).Distinct().ToArray();
            UVFitFull = uvFitFull;
        }

        /// <summary>
        /// Fills cells column by column (y varies fastest). Example: count 5 gives a 3×3 grid with
        /// dx = dy = 1/3. The cells at x=0 have y=0,1,2, and the cells at x=1 have y=0,1. A count
        /// of 0 or less returns an empty array.
        /// </summary>
        public static AABB[] CalculateCells(int count, float spacing)
        {
            List<AABB> aabbs = new List<AABB>();

            int xCount = 1;
            int yCount = 1;

            CalculateOptimalHorizontalCellCount(count, ref xCount, ref yCount);

            float dx = 1f / xCount;
            float dy = 1f / yCount;

            for (int i = 0, x = 0; x < xCount && i < count; x++)
            {
                float xMin = x * dx;
                for (int y = 0; y < yCount && i < count; y++, i++)
                {
                    float yMin = y * dy;

                    // Each cell is inset by half the spacing on every side, so neighbouring cells
                    // end up a full spacing apart.
                    AABB aabb = new AABB(new Vector3(xMin + spacing * 0.5f, yMin + spacing * 0.5f, 0), new Vector3(xMin + dx - spacing * 0.5f, yMin + dy - spacing * 0.5f, 0));
                    aabbs.Add(aabb);
                }
            }

            return aabbs.ToArray();
        }

        /// <summary>
        /// With diskSize at (1,1), i=1,2,3… yields i×i grids, and the search stops at the first
        /// grid with at least total_cell_count cells. Example: 5 → 2×2 holds only 4, so the result
        /// is 3×3. The search tops out at 255×255. A negative count leaves the caller's values
        /// unchanged.
        /// </summary>
        protected static void CalculateOptimalHorizontalCellCount(int total_cell_count, ref int xCount, ref int yCount)
        {
            if (total_cell_count < 0)
            {
                return;
            }

            Vector2 diskSize = Vector2.one;

            if (diskSize.x == 1)
            {
                for (int i = 1; i < 256; i++)
                {
                    float dy = 1.0f / i;

                    xCount = i;
                    yCount = (int)(diskSize.y / dy);

                    if (xCount * yCount >= total_cell_count)
                    {
                        return;
                    }
                }
            }
            else
            {
                for (int i = 1; i < 256; i++)
                {
                    float dx = 1.0f / i;

                    yCount = i;
                    xCount = (int)(diskSize.x / dx);

                    if (xCount * yCount >= total_cell_count)
                    {
                        return;
                    }
                }
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            AABB aabb = new AABB();
            aabb.Reset();

            for (int i = 0; i < UVIDs.Length; i++)
            {
                var uvHelper = new EdUVHelper(GetEdMesh(), UVIDs[i]);
                aabb.Add((Vector3)uvHelper.UV);
            }

            var centerA = aabb.GetCenter();
            var centerB = UVBoundary.GetCenter();

            var sizeA = aabb.Max - aabb.Min;
            var sizeB = UVBoundary.Max - UVBoundary.Min;

            // The scale is 0 when either box is flat on that axis, which avoids dividing by zero;
            // that axis then collapses onto centerB. Example: sizeA (0.5,0.25) and sizeB (1,1)
            // give scaleW 2 and scaleH 4.
            float scaleW = sizeA.x != 0 && sizeB.x != 0 ? sizeB.x / sizeA.x : 0;
            float scaleH = sizeA.y != 0 && sizeB.y != 0 ? sizeB.y / sizeA.y : 0;

            if (!UVFitFull)
            {
                // In uniform mode the smaller non-zero scale wins. For the example above, both
                // become 2, so the UVs fill 1×0.5 inside the target. If scaleW is 0 and scaleH is
                // 3, both become 3.
                if (scaleH != 0 && (scaleW > scaleH || scaleW == 0))
                {
                    scaleW = scaleH;
                }
                else
                {
                    scaleH = scaleW;
                }
            }

            for (int i = 0; i < UVIDs.Length; i++)
            {
                var uvHelper = new EdUVHelper(GetEdMesh(), UVIDs[i]);

                Vector2 uv2;
                // Offsets are taken from the source center, scaled, then re-centred on the target,
                // so a UV at centerA lands exactly on centerB.
                uv2.x = (uvHelper.UV.x - centerA.x) * scaleW + centerB.x;
                uv2.y = (uvHelper.UV.y - centerA.y) * scaleH + centerB.y;
                uvHelper.UV = uv2;
            }

            UpdateLoops();
        }
    }
}
