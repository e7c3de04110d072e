/*
 * Holds the selected vertex, edge and face IDs of one editable mesh, along with the UV IDs and
 * face loops selected in the current UV channel, and converts between the two views on demand.
 * Each mesh element set has an ordered list beside it that keeps selection order, survives Unity
 * serialization and is merged back into the sets after load. The higher-level Select and Deselect
 * calls cascade through the Only primitives, and the Sync methods rebuild one view from the other.
 * Shared and duplicate UVs are recomputed lazily behind a stale flag. Soft selection weights
 * unselected vertices in parallel by their distance to the nearest selected vertex.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using MessagePack;
using UnityEngine;
using UnityEngine.Serialization;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Implements ISerializationCallbackReceiver so that Unity calls OnAfterDeserialize after
    /// loading. Unity does not serialize HashSets, so the three serialize lists are the only
    /// persisted copy of the mesh selection.
    /// </summary>
    [Serializable]
    public class EdElemSelection : ISerializationCallbackReceiver
    {
        #region Attribute
        /// <summary>
        /// This is the membership set for vertices. Changes go through SelectVertexOnly or
        /// DeselectVertexOnly so that serializeVertexIDs stays an ordered list with the same
        /// content.
        /// </summary>
        private readonly HashSet<int> vertexIDs = new HashSet<int>();

        protected HashSet<int> VertexIDs { get { return vertexIDs; } }
        
        private readonly HashSet<int> edgeIDs = new HashSet<int>();

        protected HashSet<int> EdgeIDs { get { return edgeIDs; } }

        private readonly HashSet<int> faceIDs = new HashSet<int>();

        protected HashSet<int> FaceIDs { get { return faceIDs; } }

        /// <summary>
        /// Selected face loops in UV mode. A loop stands for the UV edge between its own UV and the
        /// previous loop's UV, so it counts as selected when both of those UVs are selected, as
        /// SyncUVToLoop shows.
        /// </summary>
        private readonly HashSet<int> loopIDs = new HashSet<int>();

        /// <summary>
        /// Selected UV IDs of the current UVChannel. Any call to SelectUVOnly, and any removal
        /// through DeselectUVOnly, marks the shared-UV cache stale.
        /// </summary>
        private readonly HashSet<int> uvIDs = new HashSet<int>();

        /// <summary>
        /// Cache filled by UpdateSharedUV: UVs that sit on the same vertices as selected UVs but
        /// are not selected themselves.
        /// </summary>
        private readonly HashSet<int> sharedUVIDs = new HashSet<int>();

        /// <summary>
        /// Cache filled by UpdateSharedUV: loops on the same edges as selected loops whose UV pair
        /// differs from the selected loop's pair.
        /// </summary>
        private readonly HashSet<int> sharedLoopIDs = new HashSet<int>();

        /// <summary>
        /// Scratch set reused by UpdateSharedUV. It first collects UV IDs, then collects loops
        /// whose UV pair matches a selected loop in either order.
        /// </summary>
        private HashSet<int> duplicateLoopIDs = new HashSet<int>();

        /// <summary>
        /// Face IDs with the most recently newly selected face first. SelectFaceOnly moves a face
        /// to the front, and deselection never removes it.
        /// </summary>
        private readonly List<int> historyFaceIDs = new List<int>();

        private readonly HashSet<int> uvFaceFilterIDs = new HashSet<int>();

        /// <summary>
        /// Change counter that is only ever incremented, so a different value means the selection
        /// changed. The size of the step carries no meaning; DeselectAll alone adds four.
        /// </summary>
        public int SelectionVersion = 1;

        /// <summary>
        /// The highlight IDs use -1 for nothing highlighted, which matches the defaults of the
        /// SetHighlight methods.
        /// </summary>
        public int HighlightVertexID = -1;

        public int HighlightEdgeID = -1;

        public int HighlightFaceID = -1;

        public int HighlightUVID = -1;

        public int HighlightUVLoopID = -1;

        public int HighlightUVFaceID = -1;

        public bool IsUVFaceSelection = true;

        /// <summary>
        /// Returns the live set, so callers edit the filter in place.
        /// </summary>
        public HashSet<int> UVFaceFilterIDs { get { return uvFaceFilterIDs; } }

        private readonly HashSet<int> FilterVertexIDs = new HashSet<int>();

        private readonly HashSet<int> FilterEdgeIDs = new HashSet<int>();

        private readonly HashSet<int> FilterFaceIDs = new HashSet<int>();

        /// <summary>
        /// Every assignment, even of the same value, re-derives the loop and UV selection for the
        /// new channel, so an EdMesh must already be set.
        /// </summary>
        public int UVChannel
        {
            get { return uvChannel; }
            set
            {
                uvChannel = value;
                OnUVChannelChanged();
            }
        }

        /// <summary>
        /// Material filter for the shared-UV lookups. A value of -1 makes UpdateSharedUV accept
        /// faces of any material.
        /// </summary>
        public int UVMaterial = -1;

        /// <summary>
        /// Unity writes this backing field directly on load, which bypasses the UVChannel setter
        /// and its resync.
        /// </summary>
        [SerializeField]
        private int uvChannel;


        /// <summary>
        /// Ordered copies of the mesh sets. New IDs are appended and reselected IDs move to the
        /// end, so the last entry is the most recently selected element. GetSelectedVertexIDs and
        /// its siblings return these lists directly.
        /// </summary>
        [SerializeField]
        private List<int> serializeVertexIDs = new List<int>();
        [SerializeField]
        private List<int> serializeEdgeIDs = new List<int>();
        [SerializeField]
        private List<int> serializeFaceIDs = new List<int>();

        /// <summary>
        /// Soft selection weights in the range 0 to 1, keyed by unselected vertex ID. Selected
        /// vertices themselves never get an entry.
        /// </summary>
        private Dictionary<int, float> softSelectionWeightVertexIDs = new Dictionary<int, float>();

        /// <summary>
        /// Edges and faces that touch a selected vertex or a vertex strictly inside the soft
        /// falloff. The affected face set below follows the same rule.
        /// </summary>
        private HashSet<int> affectSoftSelectionEdgeIDs = new HashSet<int>();

        private HashSet<int> affectSoftSelectionFaceIDs = new HashSet<int>();

        public bool IsRiggingSelection = false;

        private bool isDirty = false;

        /// <summary>
        /// Stale flag for the shared-UV cache. It starts true so the first query computes the
        /// cache.
        /// </summary>
        private bool updateSharedUV = true;

        [Obsolete]
        private bool SyncSerialize;

        #endregion


        #region UV
        /// <summary>
        /// Reapplies the UV selection to the newly set channel. In each face unwrapped in that
        /// channel, a loop is selected when both its UV and the previous loop's UV are in uvIDs,
        /// and the face's UV bound box hint is marked in the mesh cache. Loops of faces that are
        /// not unwrapped are dropped.
        /// </summary>
        private void OnUVChannelChanged()
        {
            var uvCache = GetEdMesh().MeshCache;
            foreach (var faceID in new FaceIter(GetEdMesh()))
            {
                var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
                if (faceHelper.GetUnwrappedChannel(UVChannel))
                {
                    foreach (var uvLoopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                    {
                        var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                        var uvID = loopHelper.GetUVID(UVChannel);
                        var prevUVID = loopHelper.GetPrevLoopUVID(UVChannel);
                        if (uvIDs.Contains(uvID) && uvIDs.Contains(prevUVID))
                        {
                            SelectLoopOnly(loopHelper.GetID());
                        }
                    }
                    uvCache.MarkHintFace(faceID, EdFaceHint.UVBoundBox);
                }
                else
                {
                    foreach (var uvLoopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                    {
                        if (loopIDs.Contains(uvLoopID))
                            DeselectLoopOnly(uvLoopID);
                    }
                }
            }

            // Clears uvIDs and refills it from the surviving loops, so any selected UV that no
            // selected loop ends at is lost.
            SyncLoopToUV();
        }
        #endregion

        EdMesh edMesh;
        CyneZaEditableMesh modeler;

        public virtual void SetModeler(CyneZaEditableMesh inModeler)
        {
            modeler = inModeler;
        }

        public CyneZaEditableMesh GetModeler()
        {
            return modeler;
        }

        public virtual int GetCurrentMaterialIndex()
        {
            return UVMaterial;
        }

        /// <summary>
        /// Only bumps SelectionVersion; unlike UpdateSelection, it raises no SelectionChanged
        /// event.
        /// </summary>
        public void SetDirty()
        {
            ++SelectionVersion;
        }

        /// <summary>
        /// Decides which set IsEmpty checks. Clone copies it, but CopySelection does not.
        /// </summary>
        public EdMeshElemType MainElemType { get; set; }

        public virtual EdMesh GetEdMesh()
        {
            return edMesh;
        }

        public void SetEdMesh(EdMesh edMesh)
        {
            this.edMesh = edMesh;
        }

        #region Constructor

        public EdElemSelection()
        {
        }
        #endregion

        #region External API
        /// <summary>
        /// Bumps the version and raises SelectionChanged, which also notifies
        /// CyneZaEditableMeshEvents. The Select and Deselect methods raise no event themselves,
        /// so this must follow a batch of them.
        /// </summary>
        public void UpdateSelection()
        {
            ++SelectionVersion;
            OnSelectionChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Marks the shared-UV cache stale. The next ContainsSharedUV, GetSelectedSharedUVIDs or
        /// GetSelectedSharedLoopIDs call rebuilds it.
        /// </summary>
        void InvalidateUV()
        {
            updateSharedUV = true;
        }

        /// <summary>
        /// Replaces the destination's selection with a copy of this one, ordered lists included, so
        /// selection order carries over. Soft weights, face history and highlights are not copied
        /// here.
        /// </summary>
        public void CopySelection(EdElemSelection destSelection)
        {
            destSelection.ClearSelectedIDs();
            destSelection.vertexIDs.UnionWith(vertexIDs);
            destSelection.edgeIDs.UnionWith(edgeIDs);
            destSelection.faceIDs.UnionWith(faceIDs);
            destSelection.loopIDs.UnionWith(loopIDs);
            destSelection.uvIDs.UnionWith(uvIDs);
            destSelection.sharedUVIDs.UnionWith(sharedUVIDs);
            destSelection.sharedLoopIDs.UnionWith(sharedLoopIDs);
            destSelection.duplicateLoopIDs.UnionWith(duplicateLoopIDs);

            // The lists can be appended to directly because ClearSelectedIDs emptied them above.
            destSelection.serializeVertexIDs.AddRange(serializeVertexIDs);
            destSelection.serializeEdgeIDs.AddRange(serializeEdgeIDs);
            destSelection.serializeFaceIDs.AddRange(serializeFaceIDs);
        }

        /// <summary>
        /// Copies the six highlight IDs and touches neither selection set.
        /// </summary>
        public void CopyHightlight(EdElemSelection destSelection)
        {
            ++SelectionVersion;
            destSelection.HighlightVertexID = HighlightVertexID;
            destSelection.HighlightEdgeID = HighlightEdgeID;
            destSelection.HighlightFaceID = HighlightFaceID;
            destSelection.HighlightUVID = HighlightUVID;
            destSelection.HighlightUVLoopID = HighlightUVLoopID;
            destSelection.HighlightUVFaceID = HighlightUVFaceID;
        }

        /// <summary>
        /// Builds on CopySelection and also copies soft weights, face history and MainElemType.
        /// Highlights, UV channel, material and the affected edge and face sets stay as they are on
        /// the destination.
        /// </summary>
        public EdElemSelection Clone(EdElemSelection destSelection = null)
        {
            if (destSelection == null)
            {
                destSelection = new EdElemSelection();
            }
            CopySelection(destSelection);
            // CopySelection does not clear soft weights, so the destination's own are dropped here.
            destSelection.softSelectionWeightVertexIDs.Clear();
            foreach (var kv in softSelectionWeightVertexIDs)
            {
                destSelection.softSelectionWeightVertexIDs.Add(kv.Key, kv.Value);
            }
            destSelection.historyFaceIDs.Clear();
            destSelection.historyFaceIDs.AddRange(historyFaceIDs);
            destSelection.MainElemType = MainElemType;
            return destSelection;
        }

        public void SelectVertex(int vertexID)
        {
            SelectVertexOnly(vertexID);
        }

        /// <summary>
        /// Selecting an edge also selects both end vertices, so every selected edge's endpoints are
        /// in the vertex set.
        /// </summary>
        public void SelectEdge(int edgeID)
        {
            SelectEdgeOnly(edgeID);

            SelectVertex(GetEdMesh().EdgePool.GetV0ID(edgeID));
            SelectVertex(GetEdMesh().EdgePool.GetV1ID(edgeID));
        }

        /// <summary>
        /// Selecting a face selects every boundary edge and every edge of the holes inside the
        /// face. Through SelectEdge, all of their vertices are selected too.
        /// </summary>
        public void SelectFace(int faceID)
        {
            SelectFaceOnly(faceID);

            foreach (var edgeID in new FaceEdgeIter(GetEdMesh(), faceID, false))
            {
                SelectEdge(edgeID);
            }

            foreach (var holeID in new FaceHoleInFaceIter(GetEdMesh(), faceID))
            {
                foreach (var edgeID in new FaceHoleEdgeIter(GetEdMesh(), holeID))
                {
                    SelectEdge(edgeID);
                }
            }
        }

        /// <summary>
        /// Selects the UV of every loop at a live vertex whose face is unwrapped in UVChannel,
        /// skipping loops without a UV (-1). No loops are selected, so this marks UV points only.
        /// </summary>
        public void SelectVertexUV(int vertexID)
        {
            if (GetEdMesh().VertexPool.IsAlive(vertexID))
            {
                foreach (var uvLoopID in new VertexLoopIter(GetEdMesh(), vertexID))
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                    var uvID = loopHelper.GetUVID(UVChannel);
                    if (uvID != -1 &&
                        GetEdMesh().FacePool.GetUnwrappedChannel(loopHelper.FaceID, UVChannel))
                    {
                        SelectUVOnly(uvID);
                    }
                }
            }
        }

        /// <summary>
        /// For each loop around a live edge whose face is unwrapped, selects the loop's UV, the
        /// previous loop's UV and the loop itself. Together these form one UV edge for each face on
        /// that edge.
        /// </summary>
        public void SelectEdgeUV(int edgeID)
        {
            if (GetEdMesh().EdgePool.IsAlive(edgeID))
            {
                foreach (var uvLoopID in new RadialLoopIter(GetEdMesh(), edgeID))
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                    var uvID = loopHelper.GetUVID(UVChannel);
                    if (uvID != -1 &&
                        GetEdMesh().FacePool.GetUnwrappedChannel(loopHelper.FaceID, UVChannel))
                    {
                        SelectUVOnly(uvID);
                        SelectUVOnly(loopHelper.GetPrevLoopUVID(UVChannel));

                        SelectLoopOnly(loopHelper.GetID());
                    }
                }
            }
        }

        /// <summary>
        /// Selects the UVs and loops of the face outline and its holes, but only when the face is
        /// alive and unwrapped in the channel.
        /// </summary>
        public void SelectFaceUV(int faceID)
        {
            var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
            if (faceHelper.IsAlive && faceHelper.GetUnwrappedChannel(uvChannel))
            {
                foreach (var uvLoopID in new FaceAndHoleLoopIter(GetEdMesh(), faceID))
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                    var uvID = loopHelper.GetUVID(UVChannel);
                    SelectUVOnly(uvID);
                    SelectLoopOnly(uvLoopID);
                }
            }
        }

        public void SelectUV(int uvID)
        {
            SelectUVOnly(uvID);
        }

        public void DeselectVertex(int vertexID)
        {
            DeselectVertexOnly(vertexID);
        }

        /// <summary>
        /// An end vertex is deselected only when no edge around it still carries the Selected
        /// renderable flag in the mesh. This reads the mesh flag, not edgeIDs. For example, a
        /// vertex whose three edges include one flagged edge stays selected.
        /// </summary>
        public void DeselectEdge(int edgeID)
        {
            DeselectEdgeOnly(edgeID);
            var v0ID = GetEdMesh().EdgePool.GetV0ID(edgeID);
            var v1ID = GetEdMesh().EdgePool.GetV1ID(edgeID);
            if (CountSelectedEdgesAroundVertex(v0ID) == 0)
            {
                DeselectVertex(v0ID);
            }
            if (CountSelectedEdgesAroundVertex(v1ID) == 0)
            {
                DeselectVertex(v1ID);
            }
        }

        /// <summary>
        /// DeselectFaceOnly runs first, so this face no longer counts. An edge shared with another
        /// selected face counts 1 and stays. A border edge of only this face counts 0 and is
        /// deselected, which cascades to its vertices.
        /// </summary>
        public void DeselectFace(int faceID)
        {
            DeselectFaceOnly(faceID);
            foreach (var edgeID in new FaceAndHoleEdgeIter(GetEdMesh(), faceID))
            {
                if (CountSelectedFacesAroundEdge(edgeID) == 0)
                {
                    DeselectEdge(edgeID);
                }
            }
        }

        /// <summary>
        /// Deselects the UVs of the vertex in every unwrapped face; loops stay selected.
        /// </summary>
        public void DeselectVertexUV(int vertexID)
        {
            foreach (var uvLoopID in new VertexLoopIter(GetEdMesh(), vertexID))
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                var uvID = loopHelper.GetUVID(UVChannel);
                if (uvID != -1 &&
                    GetEdMesh().FacePool.GetUnwrappedChannel(loopHelper.FaceID, UVChannel))
                {
                    DeselectUVOnly(uvID);
                }
            }
        }

        /// <summary>
        /// Visits the loops at both end vertices and deselects a loop's own UV only when that loop
        /// runs along this edge. UVs belonging to other edges at those vertices survive.
        /// </summary>
        public void DeselectEdgeUV(int edgeID)
        {
            int[] vertexIDs = {
                GetEdMesh().EdgePool.GetV0ID(edgeID),
                GetEdMesh().EdgePool.GetV1ID(edgeID)
            };
            foreach (var vertexID in vertexIDs)
            {
                foreach (var uvLoopID in new VertexLoopIter(GetEdMesh(), vertexID))
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                    var uvID = loopHelper.GetUVID(UVChannel);
                    if (uvID != -1 &&
                        loopHelper.EdgeID == edgeID &&
                        GetEdMesh().FacePool.GetUnwrappedChannel(loopHelper.FaceID, UVChannel))
                    {
                        DeselectUVOnly(uvID);
                    }
                }
            }
        }

        /// <summary>
        /// Deselects every UV the face has in the channel; loopIDs is left unchanged.
        /// </summary>
        public void DeselectFaceUV(int faceID)
        {
            var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
            if (faceHelper.GetUnwrappedChannel(UVChannel))
            {
                foreach (var uvID in faceHelper.GetUVList(UVChannel))
                {
                    DeselectUVOnly(uvID);
                }
            }
        }

        /// <summary>
        /// Also deselects the mesh vertex that owns the UV, but not any loops or edges.
        /// </summary>
        public void DeselectUV(int uvID)
        {
            DeselectUVOnly(uvID);
            DeselectVertexOnly(GetEdMesh().UVPool.GetVertexID(uvID));
        }

        /// <summary>
        /// Answers only for MainElemType. With any other type, the selection counts as empty even
        /// if the sets hold IDs.
        /// </summary>
        public bool IsEmpty()
        {
            switch (MainElemType)
            {
                case EdMeshElemType.Vertex:
                    return vertexIDs == null || vertexIDs.Count == 0;
                case EdMeshElemType.Edge:
                    return edgeIDs == null || EdgeIDs.Count == 0;
                case EdMeshElemType.Face:
                    return faceIDs == null || faceIDs.Count == 0;
                default:
                    // _Invalid element.
                    return true;
            }
        }

        /// <summary>
        /// An elemID of -1 stands for no element, so it matches an empty selection. Any elemType
        /// other than Vertex or Edge is checked against the face set.
        /// </summary>
        public bool IsIdentical(EdMeshElemType elemType, int elemID)
        {
            if (elemID == -1)
            {
                return IsEmpty();
            }
            if (elemType == EdMeshElemType.Vertex)
            {
                return vertexIDs.Count == 1 && vertexIDs.Contains(elemID);
            }
            else if (elemType == EdMeshElemType.Edge)
            {
                return edgeIDs.Count == 1 && edgeIDs.Contains(elemID);
            }
            else
            {
                return faceIDs.Count == 1 && faceIDs.Contains(elemID);
            }
        }

        /// <summary>
        /// Arithmetic mean of the selected vertex positions as stored in VertexPool, so the result
        /// is in mesh-local space. Returns zero when nothing is selected.
        /// </summary>
        public Vector3 CalculateCenterPos()
        {
            var pos = Vector3.zero;
            var counter = 0;
            foreach (var vertID in vertexIDs)
            {
                pos += GetEdMesh().VertexPool.GetPos(vertID);
                ++counter;
            }

            if (counter <= 0)
            {
                return Vector3.zero;
            }
            return pos / counter;
        }

        /// <summary>
        /// Returns the center of the bounding box of the live selected UVs, not their mean. For
        /// (0,0), (1,0) and (1,1) it gives (0.5,0.5), where the mean would be (0.67,0.33).
        /// </summary>
        public Vector2 CalculateCenterUV()
        {
            AABB aabb = default;
            aabb.Reset();

            foreach (var uvID in uvIDs)
            {
                if (GetEdMesh().UVPool.IsAlive(uvID))
                {
                    aabb.Add(GetEdMesh().UVPool.GetUV(uvID));
                }
            }

            return aabb.GetCenter();
        }

        /// <summary>
        /// Bounding box of the selected vertices in world space, using the modeler's
        /// localToWorldMatrix, so SetModeler must have been called.
        /// </summary>
        public AABB CalculateAABB()
        {
            AABB aabb = default;
            aabb.Reset();

            var localMatrix = GetModeler().transform.localToWorldMatrix;
            foreach (var vertex in vertexIDs)
            {   
                var pos = GetEdMesh().VertexPool.GetPos(vertex);
                pos = localMatrix.MultiplyPoint(pos);

                aabb.Add(pos);
            }

            // A single vertex gives a box of zero size. The box is therefore expanded by the
            // longest offset from that vertex to a neighbour across its disk edges; an isolated
            // vertex expands by zero.
            if (vertexIDs.Count == 1)
            {
                var vertex = vertexIDs.First();
                var pos = GetEdMesh().VertexPool.GetPos(vertex);

                Vector3 distPos = Vector3.zero;
                foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), vertex))
                {
                    var edge = new EdEdgeHelper(GetEdMesh(), edgeID);
                    var vSrc = edge.GetAnotherVertexPosition(vertex) - pos;
                    // Keeps the longest vector found; on a tie, the first one stays.
                    if (distPos.magnitude < vSrc.magnitude)
                        distPos = vSrc;
                }
                
                aabb.Expand(distPos);
            }

            return aabb;
        }

        public AABB CalculateUVAABB()
        {
            AABB aabb = default;
            aabb.Reset();

            foreach (var uvID in uvIDs)
            {
                aabb.Add(GetEdMesh().UVPool.GetUV(uvID));
            }

            return aabb;
        }

        /// <summary>
        /// Prefers faces over edges over vertices, so with any face selected, edges and vertices
        /// are ignored. The last list entry is the most recent selection. Faces use the cached
        /// bound box center and edges use their midpoint. Returns zero when nothing is selected.
        /// </summary>
        public Vector3 GetLastElementPos()
        {
            var selectedFaceIDs = GetSelectedFaceIDs();
            if (selectedFaceIDs.Count > 0)
            {
                var lastSelectedFaceID = selectedFaceIDs[selectedFaceIDs.Count - 1];
                return GetEdMesh().MeshCache.GetBoundBox(GetEdMesh(), lastSelectedFaceID).GetCenter();
            }
            else
            {
                var selectedEdgeIDs = GetSelectedEdgeIDs();
                if (selectedEdgeIDs.Count > 0)
                {
                    var lastSelectedEdgeID = selectedEdgeIDs[selectedEdgeIDs.Count - 1];
                    var edgeHelper = new EdEdgeHelper(GetEdMesh(), lastSelectedEdgeID);
                    return (edgeHelper.V0Pos + edgeHelper.V1Pos) * 0.5f;
                }
                else
                {
                    var selectedVertexIDs = GetSelectedVertexIDs();
                    if (selectedVertexIDs.Count > 0)
                    {
                        var lastSelectedVertexID = selectedVertexIDs[selectedVertexIDs.Count - 1];
                        return GetEdMesh().VertexPool.GetPos(lastSelectedVertexID);
                    }
                }
            }
            return Vector3.zero;
        }

        /// <summary>
        /// Clears the mesh, UV and soft selections and raises SelectionChanged. Face history and
        /// highlights are kept.
        /// </summary>
        public void DeselectAll()
        {
            SetDirty();
            ClearSelectedIDs();
            ClearSoftSelectedVertexIDs();
            UpdateSelection();
        }

        public bool ContainsVertex(int vertexID)
        {
            return vertexIDs.Contains(vertexID);
        }

        public bool ContainsEdge(int edgeID)
        {
            return edgeIDs.Contains(edgeID);
        }

        public bool ContainsFace(int faceID)
        {
            return faceIDs.Contains(faceID);
        }

        public bool ContainsUV(int uvID)
        {
            return uvIDs.Contains(uvID);
        }

        /// <summary>
        /// Refreshes the shared-UV cache first if it is stale.
        /// </summary>
        public bool ContainsSharedUV(int sharedUVID)
        {
            UpdateSharedUV();
            return sharedUVIDs.Contains(sharedUVID);
        }

        /// <summary>
        /// The length shortcut assumes distinct IDs: with {3} selected, the input [3, 3] returns
        /// false even though 3 is selected.
        /// </summary>
        public bool ContainsVertices(int[] inVertexIDs)
        {
            if (inVertexIDs.Length > this.vertexIDs.Count)
            {
                return false;
            }

            foreach (var inVertID in inVertexIDs)
            {

                if (!this.vertexIDs.Contains(inVertID))
                {
                    return false;
                }
            }

            return true;
        }

        public bool ContainsEdges(int[] inEdgeIDs)
        {
            if (inEdgeIDs.Length > this.edgeIDs.Count)
            {
                return false;
            }
            foreach (int inEdgeID in inEdgeIDs)
            {

                if (!this.edgeIDs.Contains(inEdgeID))
                {
                    return false;
                }
            }
            return true;

        }

        public bool ContainsFaces(int[] inFaceIDs)
        {
            if (inFaceIDs.Length > this.faceIDs.Count)
            {
                return false;
            }

            foreach (int inFaceID in inFaceIDs)
            {

                if (!this.faceIDs.Contains(inFaceID))
                {
                    return false;
                }
            }
            return true;
        }

        public bool ContainsUVs(int[] inUVIDs)
        {
            if (inUVIDs.Length > this.uvIDs.Count)
            {
                return false;
            }

            foreach (int inUVID in inUVIDs)
            {

                if (!this.uvIDs.Contains(inUVID))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the shared-UV cache as it stands without refreshing it. After UV changes,
        /// ContainsSharedUV or GetSelectedSharedUVIDs must run first for the result to be current.
        /// </summary>
        public bool ContainsSharedUVs(int[] inSharedUVIDs)
        {
            if (inSharedUVIDs.Length > this.sharedUVIDs.Count)
            {
                return false;
            }

            foreach (int inUVID in inSharedUVIDs)
            {

                if (!this.sharedUVIDs.Contains(inUVID))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the internal ordered list, not a copy. Changing it bypasses vertexIDs and breaks
        /// the agreement between the two.
        /// </summary>
        public List<int> GetSelectedVertexIDs()
        {
            return serializeVertexIDs;
        }

        public List<int> GetSelectedEdgeIDs()
        {
            return serializeEdgeIDs;
        }

        public List<int> GetSelectedFaceIDs()
        {
            return serializeFaceIDs;
        }

        /// <summary>
        /// Returns a new list in set order, unlike the mesh getters above.
        /// </summary>
        public List<int> GetSelectedUVIDs()
        {
            return uvIDs.ToList();
        }

        public List<int> GetSelectedLoopIDs()
        {
            return loopIDs.ToList();
        }

        /// <summary>
        /// Distinct faces that own at least one selected loop.
        /// </summary>
        public List<int> GetSelectedUVFaceIDs()
        {
            var uvFaceIDs = new HashSet<int>();
            foreach (var selectedLoopID in loopIDs)
            {
                uvFaceIDs.Add(GetEdMesh().LoopPool.GetFaceID(selectedLoopID));
            }
            return uvFaceIDs.ToList();
        }

        /// <summary>
        /// Distinct UV island IDs of the faces that own selected loops, looked up through
        /// MeshCache.
        /// </summary>
        public List<int> GetSelectedUVIslandIDs()
        {
            var uvIslandIDs = new HashSet<int>();
            foreach (var selectedLoopID in loopIDs)
            {
                uvIslandIDs.Add(GetEdMesh().MeshCache.GetFaceUVIslandID(
                    GetEdMesh().LoopPool.GetFaceID(selectedLoopID),
                    UVChannel));
            }
            return uvIslandIDs.ToList();
        }

        /// <summary>
        /// The shared-UV caches as sets, rebuilt first when stale (see UpdateSharedUV).
        /// </summary>
        public HashSet<int> SelectedSharedUVIDs { get { UpdateSharedUV(); return sharedUVIDs; } }
        public HashSet<int> SelectedSharedLoopIDs { get { UpdateSharedUV(); return sharedLoopIDs; } }
        public HashSet<int> SelectedDuplicateLoopIDs { get { UpdateSharedUV(); return duplicateLoopIDs; } }

        public List<int> GetSelectedSharedUVIDs()
        {
            UpdateSharedUV();
            return sharedUVIDs.ToList();
        }
        public List<int> GetSelectedSharedLoopIDs()
        {
            UpdateSharedUV();
            return sharedLoopIDs.ToList();
        }

        public List<int> GetHistoryFaceIDs()
        {
            return historyFaceIDs.ToList();
        }

        /// <summary>
        /// Returns the live weight dictionary, the same object as SoftSelectionWeightVertexIDs.
        /// </summary>
        public Dictionary<int, float> GetSoftSelectedDistance()
        {
            return softSelectionWeightVertexIDs;
        }
        #endregion
        #region Temporary API for storing selection state
        /// <summary>
        /// Clears the sets, the ordered lists and the shared-UV caches. Soft weights, face history,
        /// highlights and the updateSharedUV flag are left as they are.
        /// </summary>
        public void ClearSelectedIDs()
        {
            ++SelectionVersion;
            vertexIDs.Clear();
            edgeIDs.Clear();
            faceIDs.Clear();
            loopIDs.Clear();
            uvIDs.Clear();
            sharedUVIDs.Clear();
            sharedLoopIDs.Clear();
            duplicateLoopIDs.Clear();
            serializeVertexIDs.Clear();
            serializeEdgeIDs.Clear();
            serializeFaceIDs.Clear();
        }

        public Dictionary<int, float> SoftSelectionWeightVertexIDs { get { return softSelectionWeightVertexIDs; } }

        public HashSet<int> AffectSoftSelectionEdgeIDs { get { return affectSoftSelectionEdgeIDs; } }

        public HashSet<int> AffectSoftSelectionFaceIDs { get { return affectSoftSelectionFaceIDs; } }

        public void ClearSoftSelectedVertexIDs()
        {
            ++SelectionVersion;
            softSelectionWeightVertexIDs.Clear();
            affectSoftSelectionEdgeIDs.Clear();
            affectSoftSelectionFaceIDs.Clear();
        }

        /// <summary>
        /// Reselecting a vertex that is already selected moves it to the end of serializeVertexIDs,
        /// so the list order tracks the latest selection. List.Remove makes this linear in the list
        /// length.
        /// </summary>
        public void SelectVertexOnly(int vertexID)
        {
            if (vertexIDs.Contains(vertexID))
            {
                serializeVertexIDs.Remove(vertexID);
                serializeVertexIDs.Add(vertexID);
            }
            else
            {
                vertexIDs.Add(vertexID);
                serializeVertexIDs.Add(vertexID);
            }
        }

        public void SelectEdgeOnly(int edgeID)
        {
            if (edgeIDs.Contains(edgeID))
            {
                serializeEdgeIDs.Remove(edgeID);
                serializeEdgeIDs.Add(edgeID);
            }
            else
            {
                edgeIDs.Add(edgeID);
                serializeEdgeIDs.Add(edgeID);
            }
        }

        /// <summary>
        /// A newly selected face also moves to the front of historyFaceIDs. Reselecting a face that
        /// is already selected reorders only serializeFaceIDs.
        /// </summary>
        public void SelectFaceOnly(int faceID)
        {
            if (faceIDs.Contains(faceID))
            {
                serializeFaceIDs.Remove(faceID);
                serializeFaceIDs.Add(faceID);
            }
            else
            {
                faceIDs.Add(faceID);
                serializeFaceIDs.Add(faceID);
                if (historyFaceIDs.Contains(faceID))
                {
                    historyFaceIDs.Remove(faceID);
                }
                historyFaceIDs.Insert(0, faceID);
            }
        }

        /// <summary>
        /// Ignores UV IDs that are dead in UVPool. It marks the shared cache stale even when
        /// nothing was added.
        /// </summary>
        public void SelectUVOnly(int uvID)
        {
            if (!uvIDs.Contains(uvID) &&
                GetEdMesh().UVPool.IsAlive(uvID))
            {
                uvIDs.Add(uvID);
            }
            InvalidateUV();
        }

        public void SelectLoopOnly(int loopID)
        {
            if (!loopIDs.Contains(loopID))
            {
                loopIDs.Add(loopID);
            }
        }

        /// <summary>
        /// Rebuilds the shared caches only when they are marked stale. First it gathers every UV on
        /// the vertices of selected UVs for this channel and material, then removes the selected
        /// ones, leaving the shared UVs. Next, for each selected loop, it checks the other
        /// unselected loops on the same edge in unwrapped faces of the material.
        /// </summary>
        void UpdateSharedUV()
        {
            if (updateSharedUV)
            {
                updateSharedUV = false;
                sharedUVIDs.Clear();
                sharedLoopIDs.Clear();
                duplicateLoopIDs.Clear();

                var matID = GetCurrentMaterialIndex();

                foreach (var uvID in uvIDs)
                {
                    var vertexHelper = new EdVertexHelper(GetEdMesh(), GetEdMesh().UVPool.GetVertexID(uvID));
                    // duplicateLoopIDs serves here as scratch space for UV IDs and is cleared
                    // again below.
                    vertexHelper.FindAllUVs(ref duplicateLoopIDs, UVChannel, matID);
                }

                duplicateLoopIDs.ExceptWith(uvIDs);
                sharedUVIDs.UnionWith(duplicateLoopIDs);
                duplicateLoopIDs.Clear();

                foreach (var loopID in loopIDs)
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    foreach (var uvLoopID in new RadialLoopIter(GetEdMesh(), GetEdMesh().LoopPool.GetEdgeID(loopID)))
                    {
                        var faceHelper = new EdFaceHelper(GetEdMesh(), GetEdMesh().LoopPool.GetFaceID(uvLoopID));
                        if (!loopIDs.Contains(uvLoopID) && faceHelper.GetUnwrappedChannel(UVChannel))
                        {
                            if (faceHelper.MatID == matID || matID == -1)
                            {
                                var loopHelperSub = new EdLoopHelper(GetEdMesh(), uvLoopID);
                                // Take a selected loop with UV 5 and previous UV 6. A neighbour
                                // with (5,6) or (6,5) uses the same UV edge and becomes a
                                // duplicate, while a neighbour with (9,6) becomes a shared loop.
                                if ((loopHelperSub.GetUVID(UVChannel) == loopHelper.GetUVID(UVChannel) &&
                                     loopHelperSub.GetPrevLoopUVID(UVChannel) == loopHelper.GetPrevLoopUVID(UVChannel))
                                    || (loopHelperSub.GetPrevLoopUVID(UVChannel) == loopHelper.GetUVID(UVChannel) &&
                                        loopHelperSub.GetUVID(UVChannel) == loopHelper.GetPrevLoopUVID(UVChannel)))
                                {
                                    duplicateLoopIDs.Add(uvLoopID);
                                }
                                else
                                {
                                    sharedLoopIDs.Add(uvLoopID);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the ID from the ordered list only if the set held it, keeping the two in
        /// agreement.
        /// </summary>
        public void DeselectVertexOnly(int vertexID)
        {
            if (vertexIDs.Remove(vertexID))
            {
                serializeVertexIDs.Remove(vertexID);
            }
        }

        public void DeselectEdgeOnly(int edgeID)
        {
            if (edgeIDs.Remove(edgeID))
            {
                serializeEdgeIDs.Remove(edgeID);
            }
        }

        public void DeselectFaceOnly(int faceID)
        {
            if (faceIDs.Remove(faceID))
            {
                serializeFaceIDs.Remove(faceID);
            }
        }

        public void DeselectUVOnly(int uvID)
        {
            if (uvIDs.Remove(uvID))
            {
                InvalidateUV();
            }
        }

        void DeselectLoopOnly(int loopID)
        {
            loopIDs.Remove(loopID);
        }

        /// <summary>
        /// Recomputes the weights from scratch. Returns true if weights existed before or are
        /// produced now, so clearing earlier weights is also reported as an update.
        /// </summary>
        public bool UpdateSoftSelection(bool isSoftSelection, AnimationCurve softSelectionCurve, float selectionRange)
        {
            var isUpdated = softSelectionWeightVertexIDs.Any();
            ClearSoftSelectedVertexIDs();
            // Disabled soft selection, a non-positive range, an empty selection or a missing curve
            // all leave the weights cleared.
            if (!isSoftSelection || selectionRange <= 0f || vertexIDs.Count == 0 || softSelectionCurve == null)
            {
                return isUpdated;
            }

            var edMesh = GetEdMesh();
            var useGPU = SystemInfo.supportsComputeShaders;
            var unselectedVertexIDs = new List<int>();
            var unselectedVertexDistance = new List<float>();
            var selectedVertexPos = new List<Vector3>(vertexIDs.Count);
            AABB aabb = default;
            aabb.Reset();

            var edgeIDs = new HashSet<int>();
            var faceIDs = new HashSet<int>();
            foreach (var vertexID in vertexIDs)
            {
                var vertexHelper = new EdVertexHelper(edMesh, vertexID);
                selectedVertexPos.Add(vertexHelper.Pos);
                aabb.Add(vertexHelper.Pos);
                // Edges and faces around the selected vertices are always counted as affected.
                vertexHelper.CollectAllEdgeIDs(ref edgeIDs, false);
                vertexHelper.CollectAllFaceIDs(ref faceIDs);
            }

            affectSoftSelectionEdgeIDs.UnionWith(edgeIDs);
            affectSoftSelectionFaceIDs.UnionWith(faceIDs);

            foreach (var vertexID in new VertexIter(edMesh))
            {
                if (!vertexIDs.Contains(vertexID))
                {
                    var vertexPos = new EdVertexHelper(edMesh, vertexID).Pos;
                    // The AABB check with selectionRange as its argument pre-filters candidates.
                    // Only vertices that pass it get a distance and possibly a weight.
                    if (aabb.Contains(vertexPos, selectionRange))
                    {
                        unselectedVertexIDs.Add(vertexID);
                        unselectedVertexDistance.Add(0f);
                    }
                }
            }

            if (unselectedVertexIDs.Count == 0)
            {
                return isUpdated;
            }

            // Partitioner.Create splits the index range into disjoint chunks, so each
            // unselectedVertexDistance slot is written by exactly one worker. Edge and face sets
            // are gathered per chunk and merged under hashLock.
            var parallelRange = Partitioner.Create(0, unselectedVertexIDs.Count);
            // Distances are compared squared, so no square root is taken per pair.
            var selectionRangeExp = selectionRange * selectionRange;
            var hashLock = new object();
            UMXParallel.ForEach(parallelRange, (range, loopState) =>
            {
                var edgeSubIDs = new HashSet<int>();
                var faceSubIDs = new HashSet<int>();
                for (int i = range.Item1; i < range.Item2; ++i)
                {
                    var vertexID = unselectedVertexIDs[i];
                    var vertexHelper = new EdVertexHelper(edMesh, vertexID);
                    var vertexPos = vertexHelper.Pos;

                    var finalMinSqrMagnitude = float.MaxValue;
                    foreach (var selectedPos in selectedVertexPos)
                    {
                        var vDistance = vertexPos - selectedPos;
                        var sqrMagnitude = vDistance.x * vDistance.x + vDistance.y * vDistance.y + vDistance.z * vDistance.z;
                        // The comparison is strictly less than the squared range. A vertex with no
                        // selected vertex closer than selectionRange keeps float.MaxValue, whose
                        // square root divided by the range is far above 1, so the loop below skips
                        // it.
                        if (sqrMagnitude < selectionRangeExp && sqrMagnitude < finalMinSqrMagnitude)
                        {
                            finalMinSqrMagnitude = sqrMagnitude;
                        }
                    }
                    // Normalised distance to the nearest selected vertex: with a range of 2 and
                    // the nearest selected vertex at 1.0, the value is 0.5.
                    unselectedVertexDistance[i] = Mathf.Sqrt(finalMinSqrMagnitude) / selectionRange;
                    // Only vertices strictly inside the falloff add their edges and faces here. A
                    // vertex at distance 0, which coincides with a selected vertex, adds none.
                    if (unselectedVertexDistance[i] < 1f && unselectedVertexDistance[i] > 0f)
                    {
                        vertexHelper.CollectAllEdgeIDs(ref edgeSubIDs, false);
                        vertexHelper.CollectAllFaceIDs(ref faceSubIDs);
                    }
                }
                lock (hashLock)
                {
                    affectSoftSelectionEdgeIDs.UnionWith(edgeSubIDs);
                    affectSoftSelectionFaceIDs.UnionWith(faceSubIDs);
                }
            });
            for (int i = 0; i < unselectedVertexIDs.Count; ++i)
            {
                if (unselectedVertexDistance[i] > 1f)
                {
                    // _Not affected by soft selection.
                    continue;
                }
                // The weight is the curve evaluated at 1 minus the distance, clamped to 0 to 1. At
                // distance 0.5 it is curve(0.5); at distance 0 it is curve(1).
                softSelectionWeightVertexIDs.Add(
                    unselectedVertexIDs[i],
                    Mathf.Clamp01(softSelectionCurve.Evaluate(1f - unselectedVertexDistance[i])));
            }
            return true;
        }

        /// <summary>
        /// Adds the edges and faces around every weighted vertex to the affected sets without
        /// clearing them first. The work is split into chunks the same way as in
        /// UpdateSoftSelection.
        /// </summary>
        public void UpdateSoftSelectionFaceEdge()
        {
            if (softSelectionWeightVertexIDs.Count > 0)
            {
                var parallelRange = Partitioner.Create(0, softSelectionWeightVertexIDs.Count);
                // Keys are copied to a list because a dictionary cannot be indexed by the
                // partition range.
                var keys = softSelectionWeightVertexIDs.Keys.ToList();
                var hashLock = new object();
                UMXParallel.ForEach(parallelRange, (range, loopState) =>
                {
                    var edgeSubIDs = new HashSet<int>();
                    var faceSubIDs = new HashSet<int>();
                    for (int i = range.Item1; i < range.Item2; ++i)
                    {
                        var vertexHelper = new EdVertexHelper(edMesh, keys[i]);
                        vertexHelper.CollectAllEdgeIDs(ref edgeSubIDs, false);
                        vertexHelper.CollectAllFaceIDs(ref faceSubIDs);
                    }
                    lock (hashLock)
                    {
                        affectSoftSelectionEdgeIDs.UnionWith(edgeSubIDs);
                        affectSoftSelectionFaceIDs.UnionWith(faceSubIDs);
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds loopIDs from uvIDs: in each unwrapped face, a loop is selected when its UV and
        /// the previous loop's UV are both selected. For a triangle with UVs a, b and c where a and
        /// b are selected, only the loop from a to b is selected.
        /// </summary>
        public void SyncUVToLoop()
        {
            loopIDs.Clear();

            foreach (var faceID in new FaceIter(GetEdMesh()))
            {
                var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
                if (faceHelper.GetUnwrappedChannel(UVChannel))
                {
                    foreach (var uvLoopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                    {
                        var loopHelper = new EdLoopHelper(GetEdMesh(), uvLoopID);
                        var uvID = loopHelper.GetUVID(UVChannel);
                        var prevUVID = loopHelper.GetPrevLoopUVID(UVChannel);
                        if (uvIDs.Contains(uvID) && uvIDs.Contains(prevUVID))
                        {
                            SelectLoopOnly(loopHelper.GetID());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of SyncUVToLoop: uvIDs becomes exactly the two end UVs of every selected loop in
        /// an unwrapped face. UVs selected without a loop are dropped.
        /// </summary>
        public void SyncLoopToUV()
        {
            uvIDs.Clear();
            foreach (var loopID in loopIDs)
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                if (loopHelper.GetUnwrappedChannel(UVChannel))
                {
                    SelectUVOnly(loopHelper.GetUVID(UVChannel));
                    SelectUVOnly(loopHelper.GetPrevLoopUVID(UVChannel));
                }
            }
        }

        /// <summary>
        /// Keeps loops only for faces whose loops are all selected. A partly selected unwrapped
        /// face loses all its loops, and faces that are not unwrapped are left alone.
        /// </summary>
        public void SyncLoopToFace()
        {
            foreach (var faceID in new FaceIter(GetEdMesh()))
            {
                if (GetEdMesh().FacePool.GetUnwrappedChannel(faceID, UVChannel))
                {
                    var containFaceLoops = new List<int>();
                    var contain = true;
                    foreach (var uvLoopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                    {
                        containFaceLoops.Add(uvLoopID);
                        if (!loopIDs.Contains(uvLoopID))
                        {
                            contain = false;
                        }
                    }
                    if (!contain)
                    {
                        loopIDs.ExceptWith(containFaceLoops);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Only adds to the mesh selection, never removes. It selects the vertices of selected UVs,
        /// the edges of selected loops along with their vertices, and every face whose loops are
        /// all selected.
        /// </summary>
        public void SyncUVSelectionToMesh()
        {
            foreach (var faceID in new FaceIter(GetEdMesh()))
            {
                var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
                if (faceHelper.GetUnwrappedChannel(UVChannel))
                {
                    var bisectFace = true;
                    foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                    {
                        var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                        if (uvIDs.Contains(loopHelper.GetUVID(UVChannel)))
                        {
                            SelectVertex(loopHelper.VertexID);
                        }

                        if (loopIDs.Contains(loopHelper.GetID()))
                        {
                            SelectEdge(loopHelper.EdgeID);
                        }
                        else
                        {
                            bisectFace = false;
                        }
                    }

                    if (bisectFace)
                    {
                        SelectFace(faceID);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the UV selection with one derived from the mesh selection. Vertices give UV
        /// points, edges give UVs and loops, and faces give the UVs and loops of their outline and
        /// holes.
        /// </summary>
        public void SyncMeshToUVSelection()
        {
            uvIDs.Clear();
            loopIDs.Clear();
            foreach (var vertexID in this.vertexIDs)
            {
                SelectVertexUV(vertexID);
            }

            foreach (var edgeID in this.edgeIDs)
            {
                SelectEdgeUV(edgeID);
            }

            foreach (var faceID in this.faceIDs)
            {
                SelectFaceUV(faceID);
            }
        }

        #region 직렬화
        /// <summary>
        /// Merges the ordered lists back into the sets and rebuilds the UV selection only when an
        /// EdMesh is attached and this instance is the modeler's current selection. Otherwise the
        /// sets stay as they were.
        /// </summary>
        public void OnAfterDeserialize()
        {
            if (edMesh != null && softSelectionWeightVertexIDs != null && vertexIDs != null && edgeIDs != null &&
                faceIDs != null)
            {
                var modelerObject = GetModeler();
                if (modelerObject?.GetSelection() == this)
                {
                    DeserializeSelection();
                    SyncMeshToUVSelection();
                }
            }
        }

        /// <summary>
        /// Nothing needs copying: the ordered lists are updated on every select and deselect, so
        /// they already match the sets.
        /// </summary>
        public void OnBeforeSerialize()
        {
        }

        /// <summary>
        /// Counts edges around the vertex that carry the Selected flag in EdgePool, not entries of
        /// edgeIDs.
        /// </summary>
        int CountSelectedEdgesAroundVertex(int vertexID)
        {
            int counter = 0;
            foreach (var edgeID in new DiskEdgeIter(GetEdMesh(), vertexID))
            {
                if (GetEdMesh().EdgePool.CheckRenderableFlag(edgeID, EEdRenderableFlag.Selected))
                {
                    ++counter;
                }
            }
            return counter;
        }

        /// <summary>
        /// Counts faces around the edge that are in this selection's face set.
        /// </summary>
        int CountSelectedFacesAroundEdge(int edgeID)
        {
            int counter = 0;
            foreach (var faceID in new RadialFaceIter(GetEdMesh(), edgeID))
            {
                if (ContainsFace(faceID))
                {
                    ++counter;
                }
            }
            return counter;
        }

        /// <summary>
        /// Calling any of these setters with no argument clears that highlight to -1.
        /// </summary>
        public void SetHighlightVertexID(int vertexID = -1)
        {
            HighlightVertexID = vertexID;
        }

        public void SetHighlightEdgeID(int edgeID = -1)
        {
            HighlightEdgeID = edgeID;
        }

        public void SetHighlightFaceID(int faceID = -1)
        {
            HighlightFaceID = faceID;
        }

        public void SetHighlightUVID(int uvID = -1)
        {
            HighlightUVID = uvID;
        }

        public void SetHighlightUVLoopID(int loopID = -1)
        {
            HighlightUVLoopID = loopID;
        }

        public void SetHighlightUVFaceID(int faceID = -1)
        {
            HighlightUVFaceID = faceID;
        }

        /// <summary>
        /// Replaces the sets with the list contents, so duplicates in the lists collapse.
        /// </summary>
        void DeserializeSelection()
        {
            vertexIDs.Clear();
            edgeIDs.Clear();
            faceIDs.Clear();
            vertexIDs.UnionWith(serializeVertexIDs);
            edgeIDs.UnionWith(serializeEdgeIDs);
            faceIDs.UnionWith(serializeFaceIDs);
        }
        #endregion

        #region UnModelerX-> EditableMesh Event
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Raises the instance event first, then the mesh-wide notification for the modeler.
        /// </summary>
        protected virtual void OnSelectionChanged(EventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
            CyneZaEditableMeshEvents.ElementSelectionChange(GetModeler());
        }
        #endregion
    }
}
