/*
 * Gathers the quad faces of an EdMesh in rings that spread outward from a start face, then
 * rewrites UVs ring by ring so that each new ring continues the layout of the ring before it.
 * Collect runs a breadth-first walk. The start face forms the first ring if it has four loops, and
 * each later ring holds unvisited quads next to the previous ring. The walk can be limited to a
 * selection and, in unwrapped mode, to faces that share UVs and a UV island with the face they are
 * reached from. AlignQuad and AlignQuadUnwrap read the rings from CollectedFaceIDs, so Collect
 * must run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CollectFollowQuads
    {
        /// <summary>
        /// Mesh that every helper and iterator in the class is built over.
        /// </summary>
        private readonly EdMesh edMesh;

        // startFace.
        private readonly int startFaceID;

        /// <summary>
        /// UV channel used for island and unwrap checks and for every UV that the align methods
        /// read or write.
        /// </summary>
        private readonly int uvChannel;

        public EdMesh GetEdMesh() { return edMesh; }

        /// <summary>
        /// Returns the live list, not a copy, so callers see the rings change when Collect runs
        /// again.
        /// </summary>
        public List<HashSet<int>> CollectedFaceIDs { get { return collectedFaceIDs; } }

        /// <summary>
        /// One set per ring, in walk order, with the start face alone in the first set; each pass
        /// of Collect builds a fresh set, so rings never share a set.
        /// </summary>
        private List<HashSet<int>> collectedFaceIDs = new List<HashSet<int>>();

        /// <summary>
        /// Only stores its inputs; no faces are gathered until Collect is called.
        /// </summary>
        public CollectFollowQuads(EdMesh inEdMesh, int inFaceID, int uvChannel)
        {
            edMesh = inEdMesh;
            startFaceID = inFaceID;
            this.uvChannel = uvChannel;
        }

        /// <summary>
        /// Drops the rings of an earlier Collect, so repeated calls replace the list instead of
        /// appending to it.
        /// </summary>
        private void
        Reset()
        {
            CollectedFaceIDs.Clear();
        }

        public void Collect(IEnumerable<int> selectedFaces, bool isUnwrapped)
        {
            Reset();

            HashSet<int> alreadyCollected = new HashSet<int>();
            // The start face is marked up front so that no neighbour search adds it back to a
            // later ring.
            alreadyCollected.Add(startFaceID);

            HashSet<int> nextFaces = new HashSet<int>();

            EdFaceHelper startFace = new EdFaceHelper(GetEdMesh(), startFaceID);
            // A start face without exactly four loops leaves nextFaces empty, so the loop never
            // runs, CollectedFaceIDs stays empty and both align methods do nothing.
            if ( startFace.GetLoopList().Length == 4 )
            {
                nextFaces.Add(startFaceID);
            }

            while ( nextFaces.Count > 0 )
            {
                HashSet<int> newNextFaces = new HashSet<int>();
                // The ring is stored before its neighbours are searched; the last, empty set of
                // neighbours is never stored because the loop ends on it.
                CollectedFaceIDs.Add(nextFaces);

                foreach (var faceID in nextFaces) 
                {
                    // Each collector returns the quads next to faceID that are not yet in
                    // alreadyCollected. For example, starting from the centre of a 3x3 quad grid,
                    // CollectQuad yields the four edge neighbours as the second ring and the four
                    // corners as the third.
                    HashSet<int> newAlreadyCollected = isUnwrapped ? CollectUnwrapQuad(faceID, ref alreadyCollected, ref newNextFaces) : CollectQuad(faceID, ref alreadyCollected, ref newNextFaces);
                    // A null selection means no limit; otherwise neighbours outside the selection
                    // are dropped and never expanded.
                    if (selectedFaces != null)
                        newAlreadyCollected.IntersectWith(selectedFaces);
                    // alreadyCollected grows after every face, not once per ring, so later faces
                    // in the same ring do not collect the same neighbour again.
                    alreadyCollected.UnionWith(newAlreadyCollected);

                    newNextFaces.UnionWith(newAlreadyCollected);
                }

                nextFaces = newNextFaces;
            }
        }

        /// <summary>
        /// For each ring after the first, finds the loops of each face whose edge belongs to the
        /// previous ring and whose UVs are shared with it. Faces attached by one such edge get two
        /// UVs extrapolated, faces attached by two get their fourth UV completed as a
        /// parallelogram, and other counts leave the face unchanged.
        /// </summary>
        public void
        AlignQuad()
        {
            // Parallel lists: lastLoop[i] is a loop of the previous ring and lastEdge[i] is its
            // edge, so an index found in one list addresses the other.
            List<int> lastLoop = new List<int>();
            List<int> lastEdge = new List<int>();

            foreach (var face in CollectedFaceIDs)
            {
                // The first ring is never changed; it only fills lastLoop and lastEdge as the
                // reference for the second ring.
                if ( lastLoop.Count > 0 )
                {
                    foreach (var faceID in face)
                    {
                        List<int> nextEdges = new List<int>();
                        List<int> prevEdges = new List<int>();

                        foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID) )
                        {
                            EdLoopHelper nextLoop = new EdLoopHelper(GetEdMesh(), loopID);
                            // UV island
                            if ( lastEdge.Contains(nextLoop.EdgeID ))
                            {
                                // IndexOf returns the first matching position, so an edge used by
                                // two faces of the previous ring resolves to whichever loop was
                                // stored first.
                                int index = lastEdge.IndexOf(nextLoop.EdgeID);
                                EdLoopHelper prevLoop = new EdLoopHelper(GetEdMesh(), lastLoop[index]);
                                if ( prevLoop.IsUVSharedLoop(ref nextLoop, 0) )
                                {
                                    nextEdges.Add(nextLoop.GetID());
                                    // Stores the list position, not an ID, so lastLoop can be
                                    // indexed with it below.
                                    prevEdges.Add(index);
                                }
                            }
                        }

                        // single loop.
                        if ( nextEdges.Count == 1)
                        {
                            // One attached edge: the two loops that follow the attached loop in
                            // this face get new UVs.
                            EdLoopHelper nextLoop = new EdLoopHelper(GetEdMesh(), nextEdges[0]);
                            EdLoopHelper nextLoopStart = new EdLoopHelper(GetEdMesh(), nextLoop.LoopNextID);
                            EdLoopHelper nextLoopEnd = new EdLoopHelper(GetEdMesh(), nextLoopStart.LoopNextID);
                            EdUVHelper nextUVHelperStart = new EdUVHelper(GetEdMesh(), nextLoopStart.GetUVID(uvChannel));
                            EdUVHelper nextUVHelperEnd = new EdUVHelper(GetEdMesh(), nextLoopEnd.GetUVID(uvChannel));

                            EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), lastLoop[prevEdges[0]]);
                            EdLoopHelper prevLoop = new EdLoopHelper(GetEdMesh(), loop.LoopPrevID);
                            EdLoopHelper nextPrevLoop = new EdLoopHelper(GetEdMesh(), loop.LoopNextID);
                            // Each UV is a point reflection: P + (P - Q), where P and Q are UVs
                            // read around the previous ring's loop. For example, Q=(0,0) and
                            // P=(1,0) give (2,0), which continues the edge by its own length.
                            nextUVHelperStart.UV = prevLoop.GetUV(uvChannel) + prevLoop.GetUV(uvChannel) - prevLoop.GetPrevLoopUV(uvChannel);
                            nextUVHelperEnd.UV = nextPrevLoop.GetPrevLoopUV(uvChannel) + nextPrevLoop.GetPrevLoopUV(uvChannel) - nextPrevLoop.GetUV(uvChannel);
                        }
                        else if (nextEdges.Count == 2)
                        {
                            // Two attached edges meet at a corner of this face; the free corner is
                            // the loop after the right one.
                            EdLoopHelper nextLoopLeft = new EdLoopHelper(GetEdMesh(), nextEdges[0]);
                            EdLoopHelper nextLoopRight = new EdLoopHelper(GetEdMesh(), nextEdges[1]);
                            // Swaps only when right is the loop before left and not the reverse,
                            // so that left always comes first in loop order.
                            if ( nextLoopLeft.GetID() != nextLoopRight.LoopPrevID &&
                                nextLoopRight.GetID() == nextLoopLeft.LoopPrevID )
                            {
                                nextLoopLeft = new EdLoopHelper(GetEdMesh(), nextEdges[1]);
                                nextLoopRight = new EdLoopHelper(GetEdMesh(), nextEdges[0]);
                            }

                            EdLoopHelper newLoop = new EdLoopHelper(GetEdMesh(), nextLoopRight.LoopNextID);
                            EdUVHelper newUVHelper = new EdUVHelper(GetEdMesh(), newLoop.GetUVID(uvChannel));

                            // Completes a parallelogram: left's previous UV plus the right edge's
                            // vector. For example, (0,1) + ((1,1) - (1,0)) gives (0,2).
                            newUVHelper.UV = nextLoopLeft.GetPrevLoopUV(uvChannel) + (nextLoopRight.GetUV(uvChannel) - nextLoopRight.GetPrevLoopUV(uvChannel));
                        }
                    }
                }

                // The lists are rebuilt only after the whole ring has been written, so the next
                // ring is compared against this ring's updated UVs.
                lastLoop.Clear();
                lastEdge.Clear();

                foreach (var faceID in face)
                {
                    foreach (var edgeID in new FaceLoopIter(GetEdMesh(), faceID))
                    {
                        // The values from FaceLoopIter are loop IDs despite the variable name;
                        // LoopPool maps each one to its edge for lastEdge.
                        lastLoop.Add(edgeID);
                        lastEdge.Add(GetEdMesh().LoopPool.GetEdgeID(edgeID));
                    }
                }
            }
        }

        /// <summary>
        /// Unwrapped variant of AlignQuad: it matches faces to the previous ring by edge ID alone
        /// and finds the previous ring's side of each edge through the faces that the edge touches.
        /// One attached edge copies the direction of the neighbouring side edges with this face's
        /// own edge length, and two attached edges place the free corner where the two side edges'
        /// lines cross.
        /// </summary>
        public void
        AlignQuadUnwrap()
        {
            // lastFace stays null only during the first ring; lastEdge is empty then too, so
            // lastFace is never read while it is null.
            HashSet<int> lastFace = null;
            HashSet<int> lastEdge = new HashSet<int>();

            foreach (var faceGroup in CollectedFaceIDs)
            {
                if (lastEdge.Count > 0)
                {
                    foreach (var faceID in faceGroup)
                    {
                        List<int> nextEdges = new List<int>();  // next.
                        List<int> nextLoops = new List<int>();

                        foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID))
                        {
                            EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), loopID);
                            if (lastEdge.Contains(loop.EdgeID))
                            {
                                nextEdges.Add(loop.EdgeID);
                                nextLoops.Add(loop.GetID());
                            }
                        }

                        // single loop.
                        if (nextEdges.Count == 1)
                        {
                            // The edge's faces intersected with the previous ring give the face on
                            // the other side of the edge.
                            EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), nextEdges[0]);
                            HashSet<int> faceIDs;
                            edge.FindAllFaceIDs(out faceIDs);

                            EdLoopHelper nextLoop = new EdLoopHelper(GetEdMesh(), nextLoops[0]);
                            EdLoopHelper nextLoopStart = new EdLoopHelper(GetEdMesh(), nextLoop.LoopPrevID);
                            EdLoopHelper nextLoopEnd = new EdLoopHelper(GetEdMesh(), nextLoop.LoopNextID);

                            // First throws if no face of the previous ring touches the edge.
                            EdFaceHelper commonFace = new EdFaceHelper(GetEdMesh(), lastFace.Intersect(faceIDs).First());
                            EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), commonFace.FindLoopByEdgeID(edge.GetID()));
                            EdLoopHelper targetLoopStart = new EdLoopHelper(GetEdMesh(), loop.LoopPrevID);
                            EdLoopHelper targetLoopEnd = new EdLoopHelper(GetEdMesh(), loop.LoopNextID);

                            // Length of this face's UV edge on the shared edge; both new sides are
                            // scaled to it.
                            float mag = (nextLoop.GetUV(uvChannel) - nextLoop.GetPrevLoopUV(uvChannel)).magnitude;

                            EdUVHelper nextUVStart = new EdUVHelper(GetEdMesh(), nextLoopStart.GetPrevLoopUVID(uvChannel));
                            EdUVHelper nextUVEnd = new EdUVHelper(GetEdMesh(), nextLoopEnd.GetUVID(uvChannel));

                            // The two branches cover the two ways the face's end UV IDs can
                            // coincide with the target face's UV IDs; when neither matches, only
                            // an error is logged and no UV changes.
                            if (nextLoopStart.GetUVID(uvChannel) == targetLoopEnd.GetPrevLoopUVID(uvChannel) &&
                                nextLoopEnd.GetPrevLoopUVID(uvChannel) == targetLoopStart.GetUVID(uvChannel))
                            {
                                // Each new UV is an endpoint of the target edge plus the unit
                                // direction of the adjoining target side times mag.
                                nextUVStart.UV = (targetLoopEnd.GetUV(uvChannel) - targetLoopEnd.GetPrevLoopUV(uvChannel)).normalized * mag + targetLoopEnd.GetPrevLoopUV(uvChannel);
                                nextUVEnd.UV = (targetLoopStart.GetUV(uvChannel) - targetLoopStart.GetPrevLoopUV(uvChannel)).normalized * mag + targetLoopStart.GetUV(uvChannel);
                            }
                            else if (
                                nextLoopEnd.GetPrevLoopUVID(uvChannel) == targetLoopEnd.GetPrevLoopUVID(uvChannel) &&
                                nextLoopStart.GetUVID(uvChannel) == targetLoopStart.GetUVID(uvChannel))
                            {
                                nextUVStart.UV = (targetLoopEnd.GetPrevLoopUV(uvChannel) - targetLoopEnd.GetUV(uvChannel)).normalized * mag + targetLoopEnd.GetPrevLoopUV(uvChannel);
                                nextUVEnd.UV = (targetLoopStart.GetUV(uvChannel) - targetLoopStart.GetPrevLoopUV(uvChannel)).normalized * mag + targetLoopStart.GetUV(uvChannel);
                            }
                            else
                            {
                                Debug.LogError(string.Format("Wrong Edge {0}", edge.GetID()));
                            }
                        }
                        else if (nextEdges.Count == 2)
                        {
                            EdLoopHelper nextLoopLeft = new EdLoopHelper(GetEdMesh(), nextLoops[0]);
                            EdLoopHelper nextLoopRight = new EdLoopHelper(GetEdMesh(), nextLoops[1]);

                            EdEdgeHelper edgeLeft = new EdEdgeHelper(GetEdMesh(), nextEdges[0]);
                            EdEdgeHelper edgeRight = new EdEdgeHelper(GetEdMesh(), nextEdges[1]);

                            // Same left/right ordering as in AlignQuad, with the edges swapped
                            // together with their loops.
                            if (nextLoopLeft.GetID() != nextLoopRight.LoopPrevID &&
                                nextLoopRight.GetID() == nextLoopLeft.LoopPrevID)
                            {
                                nextLoopLeft = new EdLoopHelper(GetEdMesh(), nextLoops[1]);
                                nextLoopRight = new EdLoopHelper(GetEdMesh(), nextLoops[0]);

                                edgeLeft = new EdEdgeHelper(GetEdMesh(), nextEdges[1]);
                                edgeRight = new EdEdgeHelper(GetEdMesh(), nextEdges[0]);
                            }

                            EdLoopHelper newLoop = new EdLoopHelper(GetEdMesh(), nextLoopRight.LoopNextID);
                            EdUVHelper newUVHelper = new EdUVHelper(GetEdMesh(), newLoop.GetUVID(uvChannel));

                            HashSet<int> faceIDsLeft;
                            edgeLeft.FindAllFaceIDs(out faceIDsLeft);
                            HashSet<int> faceIDsRight;
                            edgeRight.FindAllFaceIDs(out faceIDsRight);

                            // Only the copies returned by FindAllFaceIDs are narrowed; lastFace
                            // itself is not modified.
                            faceIDsLeft.IntersectWith(lastFace);
                            faceIDsRight.IntersectWith(lastFace);

                            // Unity's Debug.Assert only logs on failure, so execution continues
                            // into the code below.
                            Debug.Assert( nextLoopLeft.GetID() == nextLoopRight.LoopPrevID, string.Format("Reverse  {0} ", faceID) );

                            Debug.Assert(faceIDsLeft.Count() == 1);
                            Debug.Assert(faceIDsRight.Count() == 1);

                            EdFaceHelper leftFace = new EdFaceHelper(GetEdMesh(), faceIDsLeft.First());
                            EdFaceHelper rightFace = new EdFaceHelper(GetEdMesh(), faceIDsRight.First());
                            
                            if (nextLoopLeft.GetID() == nextLoopRight.LoopPrevID)
                            {
                                int leftEdgeID = -1;
                                int rightEdgeID = -1;

                                // Searches the edges around left's previous-loop vertex for one
                                // that lies in the previous ring and in leftFace but is not an
                                // attached edge; this is the side edge that continues outward.
                                foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), nextLoopLeft.GetPrevLoopVertexID()))
                                {
                                    if ( !nextEdges.Contains(edgeID) &&
                                        lastEdge.Contains(edgeID) &&
                                        leftFace.FindLoopByEdgeID(edgeID) != -1)
                                    {
                                        leftEdgeID = edgeID;
                                        break;
                                    }
                                }

                                foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), nextLoopRight.VertexID))
                                {
                                    if (!nextEdges.Contains(edgeID) &&
                                        lastEdge.Contains(edgeID) &&
                                        rightFace.FindLoopByEdgeID(edgeID) != -1)
                                    {
                                        rightEdgeID = edgeID;
                                        break;
                                    }
                                }

                                // When a side edge is not found, the ID stays -1 and is still
                                // passed on to FindLoopByEdgeID.
                                Debug.Assert(leftEdgeID != -1 && rightEdgeID != -1, string.Format("{0} has no", faceID));

                                // left edge - face 안에서 원래의 위치.
                                EdLoopHelper leftLoop = new EdLoopHelper(GetEdMesh(), leftFace.FindLoopByEdgeID(leftEdgeID));
                                // right edge - face 안에서 원래의 위치.
                                EdLoopHelper rightLoop = new EdLoopHelper(GetEdMesh(), rightFace.FindLoopByEdgeID(rightEdgeID));
                                
                                // Both side edges are stretched by 5000 UV units past each end so
                                // that the two segments are long enough to meet.
                                Vector2 dirL = (leftLoop.GetUV(uvChannel) - leftLoop.GetPrevLoopUV(uvChannel)).normalized * 5000.0f;
                                Vector2 dirR = (rightLoop.GetUV(uvChannel) - rightLoop.GetPrevLoopUV(uvChannel)).normalized * 5000.0f;

                                // 교차점이 정답이다...
                                Line2D leftLine = new Line2D(leftLoop.GetUV(uvChannel) + dirL, leftLoop.GetPrevLoopUV(uvChannel) - dirL);
                                Line2D rightLine = new Line2D(rightLoop.GetUV(uvChannel) + dirR, rightLoop.GetPrevLoopUV(uvChannel) - dirR);

                                // UV 재결정...
                                Vector2 interUV;
                                // If the lines do not intersect, the free corner keeps its old UV.
                                if ( leftLine.Intersect(rightLine, out interUV) )
                                {
                                    newUVHelper.UV = interUV;
                                }
                            }
                        }
                    }
                }

                // The rings are rebuilt only after the whole ring has been processed, so the next
                // ring is compared against this one.
                lastFace = faceGroup;
                lastEdge.Clear();
                foreach (var faceID in faceGroup)
                {
                    foreach (var edgeID in new FaceEdgeIter(GetEdMesh(), faceID))
                    {
                        lastEdge.Add(edgeID);
                    }
                }
            }
        }

        /// <summary>
        /// Looks across each edge of the face at every face on that edge. The face itself also
        /// appears there, but it is already collected, and non-quads are skipped, so the walk never
        /// passes through them. The ref parameters are only read.
        /// </summary>
        private HashSet<int>
        CollectQuad(int inFaceID, ref HashSet<int> alreadyCollected, ref HashSet<int> nextFaces)
        {
            HashSet<int> collectedFaces = new HashSet<int>();

            foreach (var edgeID in new FaceEdgeIter(GetEdMesh(), inFaceID))
            {
                foreach (var faceID in new RadialFaceIter(GetEdMesh(), edgeID))
                {
                    EdFaceHelper face = new EdFaceHelper(GetEdMesh(), faceID);
                    if (!alreadyCollected.Contains(faceID) &&
                        face.GetLoopList().Length == 4)
                    {
                        collectedFaces.Add(faceID);
                    }
                }
            }

            return collectedFaces;
        }

        /// <summary>
        /// Accepts a neighbour across an edge only if four conditions hold: its channel is
        /// unwrapped, it is in the same UV island as this face, its loop shares UVs with this
        /// face's loop, and it has four loops.
        /// </summary>
        private HashSet<int>
        CollectUnwrapQuad(int inFaceID, ref HashSet<int> alreadyCollected, ref HashSet<int> nextFaces)
        {
            HashSet<int> collectedFaces = new HashSet<int>();

            EdFaceHelper currentFace = new EdFaceHelper(GetEdMesh(), inFaceID);
            
            foreach (var loopID in new FaceLoopIter(GetEdMesh(), inFaceID))
            {
                EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), loopID);
                foreach (var nextLoopID in new RadialLoopIter(GetEdMesh(), loop.EdgeID))
                {
                    EdLoopHelper nextLoop = new EdLoopHelper(GetEdMesh(), nextLoopID);
                    EdFaceHelper nextFace = new EdFaceHelper(GetEdMesh(), nextLoop.FaceID);
                    if (nextFace.GetUnwrappedChannel(uvChannel) &&
                        nextFace.GetUVIslandID(uvChannel) == currentFace.GetUVIslandID(uvChannel) &&
                        !alreadyCollected.Contains(nextFace.GetID()) &&
                        loop.IsUVSharedLoop(ref nextLoop, 0) &&
                        // Quad Face check.
                        nextFace.GetLoopList().Length == 4)
                    {
                        collectedFaces.Add(nextFace.GetID());
                    }
                }
            }

            return collectedFaces;
        }
    }
}
