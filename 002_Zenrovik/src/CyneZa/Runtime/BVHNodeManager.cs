/*
 * Builds and maintains a bounding-volume hierarchy over mesh elements, stored as a flat list of
 * nodes in which each node owns a contiguous range of childIDs, and each childIDs entry is an item
 * index into elementIDs. Build either splits all items recursively from one range, or first
 * buckets them along the axis whose centers divide most evenly, builds one subtree per non-empty
 * bucket and joins the bucket roots with MergeBV. After a build, ExpandBound, AddBound and
 * KillBounds edit single leaves and only mark them in a per-node dirty bit mask. The ancestors'
 * bounds are grown later, when Refiting walks the marked nodes upward, and none of these updates
 * ever shrinks a box.
 */
using System.Collections.Generic;
using System.Text;
using Zenrovik.UModeler.Loggings;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class BVHNodeManager
    {
        /// <summary>
        /// One tree node. Its left, right and parent fields are indices into bvs, a parent of -1
        /// marks the root, and [offset, offset+count) is the node's range in childIDs.
        /// </summary>
        public class BoundVolume
        {
            public Bounds bounds;
            public int    parent;
            public int    left;
            public int    right;
            public int    offset;
            public int    count;

            public bool isleaf
            {
                // Only CreateLeaf sets left to -1, so this is the leaf test; right is not checked.
                get { return left == -1; }
            }
        }

        protected EdMesh  edMesh;
        /// <summary>
        /// Item indices, which are positions in elementIDs and in the itemBounds passed to Build.
        /// Build reorders them so every node's items are contiguous, and AddBound and KillBounds
        /// append relocated leaf ranges at the end.
        /// </summary>
        public    List<int>         childIDs    = new();
        /// <summary>
        /// The element ID of each item index. AddBound appends to it and KillBounds removes nothing
        /// from it, so existing item indices keep their meaning.
        /// </summary>
        public    List<int>         elementIDs  = new();
        public    List<BoundVolume> bvs         = new();
        public    int               root;
        /// <summary>
        /// One bit per node: word node&gt;&gt;6, bit 63-(node&amp;63). Within a word the highest
        /// bit therefore stands for the lowest node index. It is sized from bvs.Count at the end of
        /// Build, and the later edits add no nodes.
        /// </summary>
        private   ulong[]           dirtyMask;
        /// <summary>
        /// Set by every edit that marks a node, so Refiting returns at once when nothing has
        /// changed.
        /// </summary>
        private   bool              refitting;

        public abstract void                         Build(EdMesh mesh);
        public abstract bool                         RayHit(Camera sceneCamera, Transform tm, int elementID, Ray ray, bool backfaceSelect, out float dist);
        public abstract List<Vector3>                GetVerticesPos(int                    elementID);

        /// <summary>
        /// itemBounds[i] and elementIDs[i] describe item i. itemBounds needs at least one entry
        /// because CalcBound starts from element 0. A bins_segment of 1 or less builds one tree,
        /// and larger values bin first. max_depth limits each Subdivide subtree; the merge nodes
        /// above the bins are not counted.
        /// </summary>
        protected void Build(Bounds[] itemBounds, int[] elementIDs, int bins_segment = 1, int max_depth = 12)
        {
            // Clears all state so that Build can run again on the same manager.
            bvs.Clear();
            childIDs.Clear();
            this.elementIDs.Clear();

            for (int i = 0; i < itemBounds.Length; i++)
            {
                this.elementIDs.Add(elementIDs[i]);
            }

            var bounds = CalcBound(itemBounds);

            if (bins_segment <= 1)
            {
                for (int i = 0; i < itemBounds.Length; i++)
                {
                    childIDs.Add(i);
                }

                // With a single tree, the first node Subdivide adds is the root, so root is 0 and
                // every parent has a lower index than its children.
                root = Subdivide(0, itemBounds.Length, itemBounds, bounds, -1, max_depth);
                // Rounded up to whole 64-bit words, so 130 nodes need 3 words.
                dirtyMask = new ulong[(bvs.Count + 63) / 64];
                PrintInfo();
                return;
            }
            
            // The bins run along the axis where item centers fall most evenly on both sides of the
            // overall center.
            int moreBalancedAxis = FindBalancedAxis(itemBounds, bounds.center);
            var min              = bounds.min[moreBalancedAxis];
            // div maps a coordinate to a bin. With bins_segment 4, min 0 and size 8, div is 0.5,
            // so a center at 5 goes to bin 2, and a center at exactly 8 gives 4, which the Min
            // below clamps to bin 3.
            var div              = bins_segment / bounds.size[moreBalancedAxis];
            var bins             = new List<int>[bins_segment];

            for (int i = 0; i < bins_segment; i++)
            {
                // Bin 0 is the childIDs list itself, so its items land at the front of childIDs
                // and its subtree can use offset 0 with no copy.
                bins[i] = i == 0 ? childIDs : new();   
            }

            for (int i = 0; i < itemBounds.Length; i++)
            {
                bins[Mathf.Min(bins_segment - 1, (int)((itemBounds[i].center[moreBalancedAxis] - min) * div))].Add(i);
            }

            var binBBIDs = new List<int>();
            for (int i = 0; i < bins_segment; i++)
            {
                var binSize = bins[i].Count;
                
                if (binSize > 0)
                {
                    var offset = 0;
                    if (i != 0)
                    {
                        // Later bins are appended in bin order after what childIDs already holds,
                        // so the ranges of consecutive bins follow one another.
                        offset = childIDs.Count;
                        childIDs.AddRange(bins[i]);
                    }

                    // Each bin gets a subtree whose bounds fit just its items, built with parent
                    // -1; MergeBV sets the real parent afterward.
                    var bbID = Subdivide(offset, binSize, itemBounds, CalcBound(itemBounds, childIDs, offset, binSize), -1, max_depth);
                    binBBIDs.Add(bbID);
                }
            }

            // Merge nodes are added after all bin subtrees, so here root has a higher index than
            // the bin nodes below it, and Refiting walks the two index ranges separately.
            root = MergeBV(binBBIDs, bounds, itemBounds.Length);
            dirtyMask = new ulong[(bvs.Count + 63) / 64];
            PrintInfo();
        }

        /// <summary>
        /// Merges the list of bv indices received, each merged into a single bound
        /// Returns the index of the root bv.
        /// </summary>
        private int MergeBV(List<int> bins, Bounds bounds, int total, int parent = -1)
        {
            // A single bin root is linked under the merge node that requested it and is returned
            // as is.
            if (bins.Count == 1)
            {
                bvs[bins[0]].parent = parent;
                return bins[0];
            }
            var left  = new List<int>();
            var right = new List<int>();

            var accumulated = 0;
            for (int i = 0; i < bins.Count; i++)
            {
                // The first root always goes left and the last always goes right, so both halves
                // are non-empty; roots in between go left while the running item count is below
                // half of total. For bins of 5, 1, 2 and 4 items (total 12), left takes 5 and 1 (6
                // is not below 6) and right takes 2 and 4.
                if (i == 0 || (accumulated < total / 2 && i + 1 != bins.Count))
                {
                    accumulated += bvs[bins[i]].count;
                    left.Add(bins[i]);
                }
                else
                {
                    do
                    {
                        right.Add(bins[i]);
                        ++i;
                    }
                    while (i < bins.Count);
                    break;
                }
            }
            // Consecutive bin roots cover one contiguous childIDs range, so the first root's
            // offset and the item total describe the merged node.
            var bv = new BoundVolume() { bounds = bounds, parent = parent, offset = bvs[bins[0]].offset, count = total };
            // The node is added before its halves are merged, so it already has an index to pass
            // down as their parent.
            bvs.Add(bv);
            var bvID = bvs.Count - 1;
            bv.left  = MergeBV(left, CalcBVBound(left), accumulated, bvID);
            bv.right = MergeBV(right, CalcBVBound(right), total - accumulated, bvID);
            return bvID;
        }

        /// <summary>
        /// Encloses the items at childIDs[offset .. offset+count); count must be at least 1.
        /// </summary>
        private static Bounds CalcBound(Bounds[] bounds, IList<int> index, int offset, int count)
        {
            var bound = bounds[index[offset]];
            for (int i = 1; i < count; i++)
            {
                bound.Encapsulate(bounds[index[offset + i]]);
            }

            return bound;
        }

        /// <summary>
        /// Encloses every item; an empty array throws because it starts from element 0.
        /// </summary>
        private static Bounds CalcBound(Bounds[] bounds)
        {
            var bound = bounds[0];
            for (int i = 1; i < bounds.Length; i++)
            {
                bound.Encapsulate(bounds[i]);
            }

            return bound;
        }

        /// <summary>
        /// Encloses the given nodes' boxes, for the two halves built in MergeBV.
        /// </summary>
        private Bounds CalcBVBound(IList<int> bv)
        {
            var bound = bvs[bv[0]].bounds;
            for (int i = 1; i < bv.Count; i++)
            {
                bound.Encapsulate(bvs[bv[i]].bounds);
            }

            return bound;
        }

        /// <summary>
        /// Builds the subtree for childIDs[offset .. offset+count), reordering that range in place,
        /// and returns the subtree's root index. Ranges of fewer than 4 items, or any range at
        /// level 0, become leaves.
        /// </summary>
        private int Subdivide(int offset, int count, Bounds[] itemBounds, Bounds bounds, int parent, int level)
        {
            if (level == 0 || count < 4)
            {
                return CreateLeaf(offset, count, bounds, parent);
            }

            var size       = bounds.size;
            var longestAxis = LongestAxis(size);
            // The split starts on the longest axis of the node's box.
            var splitIndex = SplitBoundsBasedOnAxis(offset, count, itemBounds, bounds, longestAxis);

            // A result of 0 or count means every center fell on one side of the pivot, as when all
            // items share one center on that axis. The larger of the other two axes is tried next.
            if (splitIndex == 0 || splitIndex == count)
            {
                var axis1 = (longestAxis+1) % 3;
                var axis2 = (longestAxis+2) % 3;
                splitIndex = SplitBoundsBasedOnAxis(offset, count, itemBounds, bounds,
                    size[axis1] > size[axis2] ? axis1 : axis2);
            }

            // If neither axis separates the items, they stay together in one leaf even when there
            // are more than 3 of them.
            if (splitIndex == 0 || splitIndex == count)
            {
                return CreateLeaf(offset, count, bounds, parent);
            }

            // The node is added before the recursion, so it has a lower index than everything in
            // its subtree, and the upward pass in Refiting relies on that order.
            var bv = new BoundVolume() { bounds = bounds, parent = parent, offset = offset, count = count };
            bvs.Add(bv);

            var bvID = bvs.Count - 1;
            // Child boxes are recomputed from the items on each side, so they can be smaller than
            // the halves of bounds and may overlap each other.
            bv.left  = Subdivide(offset, splitIndex, itemBounds, CalcBound(itemBounds, childIDs, offset, splitIndex), bvID, level - 1);
            bv.right = Subdivide(offset + splitIndex, count - splitIndex, itemBounds,
                CalcBound(itemBounds, childIDs, offset + splitIndex, count - splitIndex), bvID,
                level - 1);
            return bvID;
        }

        /// <summary>
        /// Leaves mark themselves with left and right set to -1 and keep their item range directly.
        /// </summary>
        private int CreateLeaf(int offset, int count, Bounds bounds, int parent)
        {
            var bv = new BoundVolume() { bounds = bounds, parent = parent, left = -1, right = -1, offset = offset, count = count };
            bvs.Add(bv);
            return bvs.Count - 1;
        }

        /// <summary>
        /// given a list of leafs, then split them along a specific axis into two groups baed on their central points
        /// </summary>
        private int SplitBoundsBasedOnAxis(int offset, int count, Bounds[] leafBounds, Bounds bounds, int axis)
        {
            // By default the pivot is the middle of the node's box on this axis.
            var pivot   = bounds.center[axis];
            // Only ranges of 16 or more items get a histogram, because count/4 clamped to 1..8
            // must reach 4; 32 items give 8 bins.
            var binSize = Mathf.Clamp(count / 4, 1, 8);
            if (binSize >= 4)
            {
                var bins  = new int[binSize];
                var min   = bounds.min[axis];
                var div = binSize / bounds.size[axis];

                for (var i = 0; i < count; i++)
                {
                    var index = Mathf.Min(binSize - 1, (int)((leafBounds[childIDs[offset + i]].center[axis] - min) * div));
                    bins[index]++;
                }
                var halfCount = count / 2;
                for (int i = 0, accumulated = 0; i < binSize; i++)
                {
                    var binCount = bins[i];
                    // The scan stops at the first bin after bin 0 where the running count reaches
                    // half, or at the last bin, so the pivot never falls inside bin 0.
                    if ((i > 0 && accumulated + binCount >= halfCount) ||
                        i + 1 == binSize)
                    {
                        // subPivot places the pivot inside the chosen bin in proportion to the
                        // items still needed. With 32 items (half 16), bins of 10, 4 and 3, min 0
                        // and div 1, bin 2 is reached with 14 accumulated, subPivot is 2/3 and the
                        // pivot is 2.67. If bin 0 alone holds more than half, the ratio is
                        // negative, clamps to 0 and puts the pivot at the start of bin 1.
                        var subPivot = binCount == 0 ? 0.5f : Mathf.Clamp01((float)(halfCount - accumulated) / binCount);
                        pivot = min + (i + subPivot) / div;
                        break;
                    }

                    accumulated += binCount;
                }
            }

            // PartitionList returns an absolute index, so subtracting offset gives the number of
            // items left of the pivot.
            return PartitionList(childIDs, leafBounds, offset, count, axis, pivot) - offset;
        }

        /// <summary>
        /// Reorders list[offset .. offset+count) in place so that entries whose center on the axis
        /// is below pivot come first, scanning from both ends and swapping misplaced pairs. It
        /// returns the index of the first entry at or above pivot, which is offset+count when there
        /// is none.
        /// </summary>
        private int PartitionList(List<int> list, Bounds[] leafBounds, int offset, int count, int axis, float pivot)
        {
            var i = offset;
            var j = offset + count - 1;
            while (i <= j)
            {
                while (i <= j)
                {
                    if ((leafBounds[list[i]].center[axis] >= pivot))
                    {
                        break;
                    }

                    i++;
                }

                while (i <= j)
                {
                    if (leafBounds[list[j]].center[axis] < pivot)
                    {
                        break;
                    }

                    j--;
                }

                if (i < j)
                {
                    var temp = list[i];
                    list[i] = list[j];
                    list[j] = temp;
                    i++;
                    j--;
                }
            }

            return i;
        }

        /// <summary>
        /// x wins only when it is strictly largest, and y beats z only when strictly larger, so a
        /// cube returns 2.
        /// </summary>
        private int LongestAxis(Vector3 v)
        {
            if (v.x > v.y && v.x > v.z)
            {
                return 0;
            }

            if (v.y > v.z)
            {
                return 1;
            }

            return 2;
        }

        /// <summary>
        /// Picks the axis where the number of item centers below the overall center is closest to
        /// half. For 10 items with 2, 5 and 7 below on x, y and z, the distances are 3, 0 and 2, so
        /// y is chosen; ties go to the later axis.
        /// </summary>
        private int FindBalancedAxis(Bounds[] bounds, Vector3 center)
        {
            int xShiftCnt = 0, yShiftCnt = 0, zShiftCnt = 0;

            for (int i = 0; i < bounds.Length; i++)
            {
                var itemV = bounds[i].center - center;
                if (itemV.x < 0) xShiftCnt++;
                if (itemV.y < 0) yShiftCnt++;
                if (itemV.z < 0) zShiftCnt++;
            }

            xShiftCnt = Mathf.Abs((bounds.Length / 2) - xShiftCnt);
            yShiftCnt = Mathf.Abs((bounds.Length / 2) - yShiftCnt);
            zShiftCnt = Mathf.Abs((bounds.Length / 2) - zShiftCnt);

            if (xShiftCnt < yShiftCnt && xShiftCnt < zShiftCnt)
            {
                return 0;
            }

            if (yShiftCnt < zShiftCnt)
            {
                return 1;
            }

            return 2;
        }

        /// <summary>
        /// 요소의 bound가 변경되었을 경우, 갱신하기 위해 호출.
        /// 확장일 경우엔 bound  전체의 갱신이 필요없기 때문에 일단 leaf 노드까지 bound 전설하고 거기까지 갱신하는 방식 적용함.
        /// </summary>
        public void ExpandBound(int elementID, Bounds bounds)
        {
            // The leaf is found by a full search of the tree, and an unknown elementID yields -1
            // and changes nothing.
            int leafIndex = FindLeafRecur(root, elementID);
            // A box that does not stick out of the leaf's box is ignored.
            if (leafIndex != -1 && CheckIfBoundsExceed(bvs[leafIndex].bounds, bounds))
            {
                bvs[leafIndex].bounds.Encapsulate(bounds);
                SetMask(leafIndex);
                refitting = true;
            }   
        }

        /// <summary>
        /// Gives an alive face the next item index and places it in the leaf chosen by its box.
        /// </summary>
        public void AddBound(int elementID, Bounds bounds)
        {
            if (edMesh.FacePool.IsAlive(elementID))
            {
                elementIDs.Add(elementID);
                
                var leafIndex = -1;
                // The choice descends by overlap volume and then by distance, and always ends on a
                // leaf.
                leafIndex = FindLeafRecur(root, bounds);
                
                Debug.Assert(leafIndex != -1);
                var leaf       = bvs[leafIndex];
                var lastoffset = new List<int>(leaf.count);
                for (int oldChildIdx = 0; oldChildIdx < leaf.count; oldChildIdx++)
                {
                    lastoffset.Add(childIDs[leaf.offset + oldChildIdx]);
                }

                // The leaf's range cannot grow in place because the next slots of childIDs belong
                // to other nodes. Its entries plus the new one are copied to the end of childIDs
                // and the leaf points there, leaving the old slice behind.
                leaf.offset = childIDs.Count;
                leaf.count++;
                childIDs.AddRange(lastoffset);
                // The new item index is the position just appended to elementIDs.
                childIDs.Add(elementIDs.Count - 1);
                leaf.bounds.Encapsulate(bounds);
                // Marks the leaf so that Refiting grows its ancestors to include the new box.
                SetMask(leafIndex);
                refitting = true;
            }
        }

        /// <summary>
        /// Copies the leaf's entries, minus those holding elementID, to a new range at the end of
        /// childIDs; the leaf's box is kept as it was.
        /// </summary>
        public void KillBounds(int elementID)
        {
            int leafIndex = -1;
            leafIndex = FindLeafRecur(root, elementID);
            if (leafIndex != -1)
            {
                var leaf       = bvs[leafIndex];
                var lastoffset = new List<int>(leaf.count);
                for (int oldChildIdx = 0; oldChildIdx < leaf.count; oldChildIdx++)
                {
                    if (elementIDs[childIDs[leaf.offset + oldChildIdx]] != elementID)
                    {
                        lastoffset.Add(childIDs[leaf.offset + oldChildIdx]);
                    }
                }

                leaf.offset = childIDs.Count;
                leaf.count--;
                childIDs.AddRange(lastoffset);
                SetMask(leafIndex);
                refitting = true;
            }
        }

        /// <summary>
        /// Node 70 sets bit 57 (63 - 6) of word 1.
        /// </summary>
        private void SetMask(int node)
        {
            dirtyMask[node >> 6] |= 1ul << (63 - (node & 63));
        }

        /// <summary>
        /// True when overlap sticks out of origin on any side; a box that only touches origin's
        /// faces counts as contained.
        /// </summary>
        protected bool CheckIfBoundsExceed(Bounds origin, Bounds overlap)
        {
            return overlap.min.x < origin.min.x ||
                   overlap.min.y < origin.min.y ||
                   overlap.min.z < origin.min.z ||
                   overlap.max.x > origin.max.x ||
                   overlap.max.y > origin.max.y ||
                   overlap.max.z > origin.max.z;
        }

        public void Refiting()
        {
            if(!refitting) return;
            
            // Children must be processed before parents. In a single tree (root 0) parents have
            // lower indices, so words are walked from the top down. With bins, the indices below
            // root are the bin subtrees, walked first from just under root down to 0. Their
            // merge-node parents have higher indices, so they are marked in dirtyMask and picked
            // up by the second walk, from the top down to root's word.
            for (int maskIdx = (root == 0 ? bvs.Count : root -1) / 64; maskIdx >= 0; maskIdx--)
            {
                var maskItem = dirtyMask[maskIdx];
                if (maskItem != 0)
                {
                    UpdateBVHBound(maskIdx * 64, maskItem);
                }
            }
            if (root != 0)
            {
                for (int maskIdx = bvs.Count / 64; maskIdx >= root / 64; maskIdx--)
                {
                    var maskItem = dirtyMask[maskIdx];
                    if (maskItem != 0)
                    {
                        UpdateBVHBound(maskIdx * 64, maskItem);
                    }
                }
            }

            // All marks are cleared at the end, including those set on the root.
            for (int maskIdx = 0; maskIdx < dirtyMask.Length; maskIdx++)
            {
                dirtyMask[maskIdx] = 0;
            }

            refitting = false;
        }

        /// <summary>
        /// Handles one 64-node word starting at node offset. Bit 0 is the highest node of the word,
        /// so scanning bits upward visits nodes from high index to low. A grown parent that lies
        /// earlier in the same word is set in the local mask and visited later in this scan; any
        /// other grown parent is marked in dirtyMask.
        /// </summary>
        private ulong UpdateBVHBound(int offset, ulong mask)
        {
            var maskIdx = 0;
            while (maskIdx < 64)
            {
                if ((mask & (1ul << maskIdx)) != 0)
                {
                    var nodeIndex = offset + (63 - maskIdx);
                    var n         = bvs[nodeIndex].parent;
                    if (UpdateBound(n, nodeIndex))
                    {
                        if (n >> 6 == offset >> 6 && n < nodeIndex)
                        {
                            mask |= (1UL << (63 - (n & 63)));
                        }
                        else
                        {
                            SetMask(n);
                        }
                    }

                    maskIdx++;
                    continue;
                }

                // Skips 16 or 4 bits at once when none is set in that span. With only bit 40 set,
                // the scan visits 0, 16, 32, 36 and then 40.
                maskIdx += (mask & (0xFFFFUL << maskIdx)) == 0 ? 16 :
                    (mask & (0xFUL << maskIdx)) == 0            ? 4 : 1;
            }

            return mask;
        }

        /// <summary>
        /// Returns true only when the parent had to grow. It returns false for the root's parent -1
        /// and when the child already fits, which stops the upward propagation.
        /// </summary>
        private bool UpdateBound(int parent, int child)
        {
            UMLogger.Debug($"{nameof(UpdateBound)} : p{parent} c{child}");
            if (parent != -1 && CheckIfBoundsExceed(bvs[parent].bounds, bvs[child].bounds))
            {
                bvs[parent].bounds.Encapsulate(bvs[child].bounds);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Depth-first search, left subtree first, for a leaf holding id. It returns -1 when no
        /// leaf has it, and its cost grows with the whole tree rather than with its depth.
        /// </summary>
        private int FindLeafRecur(int node, int id)
        {
            if (bvs[node].isleaf)
            {
                for (int childIdx = 0; childIdx < bvs[node].count; childIdx++)
                {
                    if (elementIDs[childIDs[bvs[node].offset + childIdx]] == id)
                    {
                        return node;
                    }
                }

                return -1;
            }

            var leafNode = FindLeafRecur(bvs[node].left, id);
            if (leafNode != -1)
            {
                return leafNode;
            }

            return FindLeafRecur(bvs[node].right, id);
        }

        /// <summary>
        /// Descends into the child with the larger positive overlap volume, otherwise into the
        /// right child when it overlaps at all, otherwise into the child nearer by Distance. Equal
        /// positive overlaps go right.
        /// </summary>
        private int FindLeafRecur(int node, Bounds bounds)
        {
            if (bvs[node].isleaf)
            {
                return node;
            }

            var leftBound  = bvs[bvs[node].left].bounds;
            var rightbound = bvs[bvs[node].right].bounds;

            var leftOverlap  = CalculateBoundsOverlap(leftBound, bounds);
            var rightOverlap = CalculateBoundsOverlap(rightbound, bounds);

            if (leftOverlap > rightOverlap && leftOverlap > 0)
            {
                return FindLeafRecur(bvs[node].left, bounds);
            }

            if (rightOverlap > 0)
            {
                return FindLeafRecur(bvs[node].right, bounds);
            }

            return FindLeafRecur(Distance(leftBound, bounds) < Distance(rightbound, bounds) ? bvs[node].left : bvs[node].right, bounds);
        }

        /// <summary>
        /// Volume of the intersection box, which is 0 when the boxes are disjoint on any axis. A
        /// flat box with zero thickness also gives 0 and is therefore placed by distance.
        /// </summary>
        private float CalculateBoundsOverlap(Bounds bounds1, Bounds bounds2)
        {
            Vector3 overlapMin = Vector3.Max(bounds1.min, bounds2.min);
            Vector3 overlapMax = Vector3.Min(bounds1.max, bounds2.max);

            return Mathf.Max(0, overlapMax.x - overlapMin.x) * 
                   Mathf.Max(0, overlapMax.y - overlapMin.y) * 
                   Mathf.Max(0, overlapMax.z - overlapMin.z);
        }

        /// <summary>
        /// The largest gap between the boxes on any axis. It is positive when they are separated,
        /// so x ranges 0..1 and 3..4 give 2, and zero or negative when they touch or overlap.
        /// </summary>
        private float Distance(Bounds bounds1, Bounds bounds2)
        {
            var d1 = bounds1.min - bounds2.max;
            var d2 = bounds2.min - bounds1.max;
            
            return Mathf.Max(d1.x, d1.y, d1.z, d2.x, d2.y, d2.z);
        }

        /// <summary>
        /// Logs the item counts, the childIDs order and each node's fields; the number in
        /// parentheses is the node's index in bvs.
        /// </summary>
        private void PrintInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"[elementIDs] {elementIDs.Count}");
            sb.AppendLine($"[childIDs] {childIDs.Count}");
            foreach (var id in childIDs)
            {
                sb.Append($"{id} ");
            }
            sb.AppendLine();
            sb.AppendLine($"[bvs] {bvs.Count}");
            var depth = 0;
            foreach (var bv in bvs)
            {
                sb.AppendLine(
                    $"({depth++})bv offset : {bv.offset}, count : {bv.count}, left : {bv.left}, right : {bv.right}, parent : {bv.parent}, isLeaf : {bv.isleaf}");
            }

            sb.AppendLine();
            UMLogger.Debug(sb.ToString());
        }
    }
}
