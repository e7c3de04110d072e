/*
 * Selects UV edge loops: from each seed loop it walks outward across UV vertices shared by three
 * or four loops of the chosen UV channel, gathering loops whose edges lie on faces other than
 * those around the current edge. The gathered set is then applied in one ElemUVSelectionCommand
 * with the chosen SelectMode. Seeds come from the constructor argument or, when none is given,
 * from the modeler's current loop selection.
 */
namespace Zenrovik.CyneZa.Runtime
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public class UVEdgeLoopSelectionCommand : UVEditorCompositeCommand
    {
        [SerializeField]
        public int UVChannel;

        [field: SerializeField]
        public int[] Loops { get; set; } = Array.Empty<int>();

        /// <summary>   Gets or sets the mode of the select. </summary>
        ///
        /// <value> The select mode. </value>
        [field: SerializeField]
        public SelectMode SelectMode { get; set; } = SelectMode.Plus;

        protected override void ExecuteCommandsImpl()
        {
            // Shared across all seeds, so loops reached from one seed are not walked again from
            // another.
            HashSet<int> finalSelectionLoopHash = new HashSet<int>();
            foreach (int loopID in Loops)
            {
                EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);

                // Seeds are only enqueued; a seed enters the set only if the walk reaches it from
                // a neighbour.
                SelectDirection(loopHelper.GetID(), ref finalSelectionLoopHash);
            }

            ElemUVSelectionCommand selCommand = new ElemUVSelectionCommand(GetModeler(), null, finalSelectionLoopHash, null, SelectMode);
            ExecuteAndAddCommand(selCommand);
        }

        void SelectDirection(int loopID, ref HashSet<int> loopHash)
        {
            Queue<int> q = new Queue<int>();
            q.Enqueue(loopID);

            HashSet<int> dstHasSetr = new HashSet<int>();
            HashSet<int> dstFaceIDs = new HashSet<int>();

            // Caps the walk at 100000 dequeued loops.
            int limitCount = 100000;
            while (limitCount > 0 && q.Count > 0)
            {         
                EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), q.Dequeue());
                EdEdgeHelper srcEdgeHelper = new EdEdgeHelper(GetEdMesh(), loopHelper.EdgeID);

                dstFaceIDs.Clear();
                // Faces touching the current edge; candidates whose edge shares any of these faces
                // are rejected below.
                srcEdgeHelper.JoinAllFaceIDs(ref dstFaceIDs);

                // Both UVs on this channel are expanded: the loop's own and its previous loop's.
                int[] uvArr = new int[] { loopHelper.GetUVID(UVChannel), loopHelper.GetPrevLoopUVID(UVChannel) };

                foreach (int uv in uvArr)
                {
                    EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), uv);                 

                    HashSet<int> loopSet = new HashSet<int>();
                    // All loops on this channel that share the UV.
                    uvHelper.AddAllLoopIDs(ref loopSet, UVChannel);

                    // 정점 v가 2개 이상의 edge를 가지면 cancel
                    if (loopSet.Count == 4 || loopSet.Count == 3)
                    {
                        // 이전에 선택된 곳은 넣지 않음.
                        loopSet.ExceptWith(loopHash);

                        foreach (int loopIDOfOtherFace in loopSet)
                        {
                            if (!loopHash.Contains(loopIDOfOtherFace))
                            {
                                EdLoopHelper loopHelper2 = new EdLoopHelper(GetEdMesh(), loopIDOfOtherFace);
                                // Skips loops on the same face or the same edge as the current
                                // one.
                                if (loopHelper.FaceID != loopHelper2.FaceID && loopHelper.EdgeID != loopHelper2.EdgeID)
                                {
                                    EdEdgeHelper destEdgeHelper = new EdEdgeHelper(GetEdMesh(), loopHelper2.EdgeID);
                                    dstHasSetr.Clear();
                                    destEdgeHelper.JoinAllFaceIDs(ref dstHasSetr);

                                    // 폴리곤을 넘어서는 즉 서로 다른 폴리곤의 loop.
                                    dstHasSetr.IntersectWith(dstFaceIDs);
                                    // With no face in common the candidate continues the line
                                    // across the vertex; e.g. at a UV shared by four loops, the
                                    // ones whose edges border the current edge's faces drop out.
                                    if (dstHasSetr.Count == 0)
                                    {
                                        q.Enqueue(loopIDOfOtherFace);
                                        // Marked when enqueued, so each loop is queued at most
                                        // once.
                                        loopHash.Add(loopIDOfOtherFace);
                                    }
                                }
                            }
                        }
                    }
                }
                limitCount--;
            }
        }

        public UVEdgeLoopSelectionCommand()
        {
        }

        public UVEdgeLoopSelectionCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inSelectedLoops = null, SelectMode inSelectMode = SelectMode.Plus) : base()
        {
            ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));

            // The channel is fixed at construction from the current selection; later selection
            // changes don't alter it.
            UVChannel = GetSelection().UVChannel;

            SelectMode = inSelectMode;
            // A given loop list is copied into an array; otherwise the current selection is read
            // now.
            if (inSelectedLoops != null)
            {
                Loops = inSelectedLoops.ToArray();
            }
            else
            {
                Loops = GetModeler().GetSelection().GetSelectedLoopIDs().ToArray();
            }
        }
    }
}
