/*
 * Stores per-vertex mesh data in arrays indexed by vertex ID: vertex records (edge link and
 * renderable flags), positions, and optional colors and bone weights whose presence the
 * activateBuffer flags control. The base element pool supplies headers, alive state, capacity and
 * the valid-size count. OnAllocHeap resizes the arrays when capacity changes, and IsColorsEnabled
 * and EnableBoneWeights bring the optional arrays back to capacity. Vertices enter through Add,
 * Join, UpdateElement or Deserialize; ClearDead compacts them and RemapIDs renumbers their edge
 * links. The bone-weight editors read a vertex's four slots into lists, rebalance the other slots
 * around an edited one, then merge and compact them back into the struct.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Array = System.Array;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EdVertexPool : EdElemPool
    {
        /// <summary>
        /// Marks an empty bone slot; the bone-weight code compares against both this constant and
        /// the literal -1.
        /// </summary>
        public const int NonIndex = -1;
        /// <summary>
        /// Shared fallback with full weight on bone 0 and the other three slots empty;
        /// ValidateBoneWeight writes it when all four slots of a vertex end up empty.
        /// </summary>
        public static BoneWeight defaultBoneWeight = new BoneWeight
        {
            boneIndex0 = 0,
            boneIndex1 = -1,
            boneIndex2 = -1,
            boneIndex3 = -1,
            weight0 = 1f,
            weight1 = 0f,
            weight2 = 0f,
            weight3 = 0f,
        };

        /// <summary>
        /// Bit flags for the optional buffers; each test masks a single bit, so switching colors on
        /// or off leaves the bone-weight bit as it was, and the reverse.
        /// </summary>
        [SerializeField] private EActivateBuffer activateBuffer = EActivateBuffer.Default;

        // 초기 Root Bone으로 초기화.
        [NonSerialized]
        public BoneWeight defaultBindBoneWeight = new BoneWeight
        {
            boneIndex0 = 0,
            boneIndex1 = -1,
            boneIndex2 = -1,
            boneIndex3 = -1,
            weight0 = 1f,
            weight1 = 0f,
            weight2 = 0f,
            weight3 = 0f,
        };

        /// <summary>
        /// vertices, positions, colors and boneWeights share one index space: entry i of each
        /// belongs to vertex ID i.
        /// </summary>
        [SerializeField] private EdVertex[] vertices;
        [SerializeField] private Vector3[] positions;

        public static Color defaultColor = Color.white;
        /// <summary>
        /// Can be null while the Color flag is off, because DisableColors drops the array.
        /// </summary>
        [SerializeField] private Color[] colors;

        /// <summary>
        /// Can be null, empty or stale while the BoneWeight flag is off, because DisableBoneWeights
        /// clears only the flag.
        /// </summary>
        [SerializeField] private BoneWeight[] boneWeights;

        public EdVertex[] Vertices => vertices;
        public Color[] Colors => colors;
        public Vector3[] Positions => positions;
        public BoneWeight[] BoneWeights => boneWeights;

        public EActivateBuffer ActivateBuffer => activateBuffer;

        /// <summary>
        /// The base pool takes the current capacity from the length of the vertex array.
        /// </summary>
        protected override int ArrayOldCapacity => vertices.Length;

        public int boneIndex = 0;

        /// <summary>
        /// Replaces every flag at once without allocating or freeing arrays; the next
        /// IsColorsEnabled read or EnableBoneWeights call sizes the matching buffer.
        /// </summary>
        public void SetActiveBuffer(EActivateBuffer active)
        {
            activateBuffer = active;
        }

        /// <summary>
        /// Tests only the flag; the array itself may still be null or shorter than capacity.
        /// </summary>
        public bool IsBoneWeightsBufferEnabled => (activateBuffer & EActivateBuffer.BoneWeight) == EActivateBuffer.BoneWeight;

        /// <summary>
        /// Tests the data rather than the flag: null compares false through the lifted operator,
        /// and an empty array is also false.
        /// </summary>
        public bool IsBoneWeightsDataEnabled => boneWeights?.Length > 0;

        public bool IsColorsEnabled
        {
            // Reading this property can reallocate. When the flag is set and colors is null or not
            // at capacity, it builds an array of capacity length and copies the overlapping
            // prefix. New entries keep Color's default of transparent black, not defaultColor. For
            // example, capacity 8 with 5 colors gives 8 entries with the first 5 kept. Every
            // caller that checks this property can therefore resize colors.
            get
            {
                var enabled = (activateBuffer & EActivateBuffer.Color) == EActivateBuffer.Color;
                if (enabled)
                {
                    if ((colors == null) || (colors.Length != GetArrayCapacity()))
                    {
                        var tempColors = new Color[GetArrayCapacity()];
                        if (colors != null)
                        {
                            Array.Copy(colors, 0, tempColors, 0, Mathf.Min(tempColors.Length, colors.Length));
                        }

                        colors = tempColors;
                    }
                }

                return enabled;
            }
        }

        /// <summary>
        /// Copies with the source length, so each destPool array must be at least as long as this
        /// pool's array; destination entries past that length keep their old values.
        /// </summary>
        public void Clone(EdVertexPool destPool)
        {
            base.Clone(destPool);

            destPool.activateBuffer = activateBuffer;
            Array.Copy(vertices, destPool.vertices, vertices.Length);
            Array.Copy(positions, destPool.positions, positions.Length);

            // This read may first resize this pool's colors to its capacity, so the copy below
            // uses that length, and EnableColors has already sized the destination to destPool's
            // capacity.
            if (IsColorsEnabled)
            {
                destPool.EnableColors();
                System.Array.Copy(colors, destPool.colors, colors.Length);
            }
            else
            {
                destPool.DisableColors();
            }

            if (IsBoneWeightsBufferEnabled)
            {
                destPool.EnableBoneWeights();
                Array.Copy(boneWeights, destPool.boneWeights, boneWeights.Length);
                // The bind weight is NonSerialized, so it is carried across explicitly, and only
                // when bone weights are on.
                destPool.defaultBindBoneWeight = defaultBindBoneWeight;
            }
            else
            {
                destPool.DisableBoneWeights();
            }
        }

        /// <summary>
        /// Same steps as Clone, plus a reset of destination vertex records that lie past this
        /// pool's length.
        /// </summary>
        public void Copy(EdVertexPool destPool)
        {
            base.Copy(destPool);

            destPool.activateBuffer = activateBuffer;
            Array.Copy(vertices, destPool.vertices, vertices.Length);
            Array.Copy(positions, destPool.positions, positions.Length);

            // Vertex slots beyond the copied range would otherwise keep stale edge links and
            // flags, so they are set to a default EdVertex.
            if (vertices.Length < destPool.vertices.Length)
            {
                var emptyVertex = new EdVertex();
                for (var i = vertices.Length; i < destPool.vertices.Length; i++)
                {
                    destPool.vertices[i] = emptyVertex;
                }
            }

            if (IsColorsEnabled)
            {
                destPool.EnableColors();
                System.Array.Copy(colors, destPool.colors, colors.Length);
            }
            else
            {
                destPool.DisableColors();
            }

            if (IsBoneWeightsBufferEnabled)
            {
                destPool.EnableBoneWeights();
                Array.Copy(boneWeights, destPool.boneWeights, boneWeights.Length);
                destPool.defaultBindBoneWeight = defaultBindBoneWeight;
            }
            else
            {
                destPool.DisableBoneWeights();
            }
        }

        /// <summary>
        /// Rewrites the bone indices of each alive vertex through bindIndices. A slot with positive
        /// weight takes the mapped index; a missing key or a mapped -1 falls back to bone 0. A slot
        /// with zero or negative weight becomes -1 whatever its index. Example: indices (5, 9, 2,
        /// 0) with weights (0.7, 0.3, 0, 0) and the map {5→2} give (2, 0, -1, -1).
        /// </summary>
        internal void RemapWeightIndex(Dictionary<int, int> bindIndices)
        {
            if (IsBoneWeightsBufferEnabled)
            {
                // Walks the whole array length and skips dead slots through the base headers.
                for (int vIdx = 0; vIdx < vertices.Length; vIdx++)
                {
                    if (headers[vIdx].alive)
                    {
                        // 0
                        if (boneWeights[vIdx].weight0 > 0.0f)
                        {
                            if (bindIndices.TryGetValue(boneWeights[vIdx].boneIndex0, out int realTimeIndex))
                            {
                                if (realTimeIndex != -1)
                                {
                                    boneWeights[vIdx].boneIndex0 = realTimeIndex;
                                }
                                else
                                {
                                    boneWeights[vIdx].boneIndex0 = 0;
                                }
                            }
                            else
                            {
                                boneWeights[vIdx].boneIndex0 = 0;
                            }
                        }
                        else
                        {
                            boneWeights[vIdx].boneIndex0 = -1;
                        }

                        // 1
                        if (boneWeights[vIdx].weight1 > 0.0f)
                        {
                            if (bindIndices.TryGetValue(boneWeights[vIdx].boneIndex1, out int realTimeIndex))
                            {
                                if (realTimeIndex != -1)
                                {
                                    boneWeights[vIdx].boneIndex1 = realTimeIndex;
                                }
                                else
                                {
                                    boneWeights[vIdx].boneIndex1 = 0;
                                }
                            }
                            else
                            {
                                boneWeights[vIdx].boneIndex1 = 0;
                            }
                        }
                        else
                        {
                            boneWeights[vIdx].boneIndex1 = -1;
                        }

                        // 2
                        if (boneWeights[vIdx].weight2 > 0.0f)
                        {
                            if (bindIndices.TryGetValue(boneWeights[vIdx].boneIndex2, out int realTimeIndex))
                            {
                                if (realTimeIndex != -1)
                                {
                                    boneWeights[vIdx].boneIndex2 = realTimeIndex;
                                }
                                else
                                {
                                    boneWeights[vIdx].boneIndex2 = 0;
                                }
                            }
                            else
                            {
                                boneWeights[vIdx].boneIndex2 = 0;
                            }
                        }
                        else
                        {
                            boneWeights[vIdx].boneIndex2 = -1;
                        }

                        // 3
                        if (boneWeights[vIdx].weight3 > 0.0f)
                        {
                            if (bindIndices.TryGetValue(boneWeights[vIdx].boneIndex3, out int realTimeIndex))
                            {
                                if (realTimeIndex != -1)
                                {
                                    boneWeights[vIdx].boneIndex3 = realTimeIndex;
                                }
                                else
                                {
                                    boneWeights[vIdx].boneIndex3 = 0;
                                }
                            }
                            else
                            {
                                boneWeights[vIdx].boneIndex3 = 0;
                            }
                        }
                        else
                        {
                            boneWeights[vIdx].boneIndex3 = -1;
                        }

                        // This happens only when none of the four weights is positive; the vertex
                        // is then rebound to this pool's defaultBindBoneWeight.
                        if ((boneWeights[vIdx].boneIndex0 == -1) &&
                            (boneWeights[vIdx].boneIndex1 == -1) &&
                            (boneWeights[vIdx].boneIndex2 == -1) &&
                            (boneWeights[vIdx].boneIndex3 == -1))
                        {
                            boneWeights[vIdx] = defaultBindBoneWeight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the array along with the flag, so enabling colors again starts from zeroed colors.
        /// </summary>
        public void DisableColors()
        {
            activateBuffer &= ~EActivateBuffer.Color;

            colors = null;
        }

        /// <summary>
        /// When the length differs from capacity, this allocates a fresh array and discards the old
        /// colors, while the IsColorsEnabled getter keeps the prefix.
        /// </summary>
        public void EnableColors()
        {
            activateBuffer |= EActivateBuffer.Color;

            if ((colors == null) || (colors.Length != GetArrayCapacity()))
            {
                colors = new Color[GetArrayCapacity()];
            }
        }

        /// <summary>
        /// The input lists line up with headers by position i, and the header's id picks the
        /// destination slot. Only the edge link and the renderable flags are taken from each input
        /// vertex. An empty bone-weight or color list leaves the stored values alone; a non-empty
        /// one needs one entry per header.
        /// </summary>
        public void UpdateElement(List<EdElemHeader> headers, List<EdVertex> inVertices, List<Vector3> inPosition,
            List<BoneWeight> inBoneWeights, List<Color> inColors)
        {
            UpdateElementHeaders(headers);

            for (var i = 0; i < headers.Count; i++)
            {
                int id = headers[i].id;

                vertices[id].renderableFlags = inVertices[i].renderableFlags;
                vertices[id].edge = inVertices[i].edge;
                positions[id] = inPosition[i];

                if (IsBoneWeightsBufferEnabled && (inBoneWeights.Count > 0))
                {
                    boneWeights[id] = inBoneWeights[i];
                }

                if (IsColorsEnabled && (inColors.Count > 0))
                {
                    colors[id] = inColors[i];
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EdVertex Get(int id)
        {
            return vertices[id];
        }

        /// <summary>
        /// Shrinks vertices and positions to zero length and keeps the flags. Bone weights become
        /// an empty array when enabled and null otherwise, so IsBoneWeightsDataEnabled is false
        /// afterwards either way.
        /// </summary>
        public override void Empty()
        {
            base.Empty();

            vertices = new EdVertex[0];
            positions = new Vector3[0];

            if (IsBoneWeightsBufferEnabled)
            {
                boneWeights = new BoneWeight[0];
            }
            else
            {
                boneWeights = null;
            }

            if (IsColorsEnabled)
            {
                colors = null;
            }
            else
            {
                colors = new Color[0];
            }
        }

        /// <summary>
        /// Appends every slot of another pool up to its valid size, dead ones included. Add shifts
        /// each ID by elemOffset.vOffset and each edge link by eOffset, so the source layout is
        /// kept at an offset. Bone weights are passed on only when both pools have them on.
        /// Otherwise Add gets an all-zero weight, which it replaces with defaultBindBoneWeight if
        /// this pool has bone weights on.
        /// </summary>
        public void Join(EdVertexPool pool, EdElemOffset elemOffset, Matrix4x4 transform)
        {
            if (IsBoneWeightsBufferEnabled && pool.IsBoneWeightsBufferEnabled)
            {
                for (int i = 0; i < pool.arrayValidSize; i++)
                {
                    Vector3 pos = pool.Positions[i];
                    // Skips MultiplyPoint when the matrix equals identity, so positions are copied
                    // unchanged in that case.
                    if (transform != Matrix4x4.identity)
                    {
                        pos = transform.MultiplyPoint(pos);
                    }

                    Add(i, pool.headers[i], pool.vertices[i], pos, elemOffset, pool.BoneWeights[i]);
                }
            }
            else
            {
                for (int i = 0; i < pool.arrayValidSize; i++)
                {
                    Vector3 pos = pool.Positions[i];
                    if (transform != Matrix4x4.identity)
                    {
                        pos = transform.MultiplyPoint(pos);
                    }

                    Add(i, pool.headers[i], pool.vertices[i], pos, elemOffset);
                }
            }
        }

        /// <summary>
        /// Moves each alive entry down by vBuffer[i] to close the gaps left by dead entries.
        /// Entries are handled in ascending order and a target never lies above its source, so no
        /// unread entry is overwritten. Example: alive indices 0, 2 and 3 with offsets 0, 1 and 1
        /// land at 0, 1 and 2. The arrays are then cut to the alive count.
        /// </summary>
        public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            int exceptID = NonIndex;
            int newValidSize = 0;
            for (int i = 0; i < arrayValidSize; i++)
            {
                int vOffset = offsetBuffers.vBuffer[i];

                if (IsAlive(i))
                {
                    // An alive entry must have a real offset to move by.
                    Debug.Assert(vOffset != NonIndex);

                    var newID = i - vOffset;
                    // Consecutive alive entries must land on consecutive targets, so the compacted
                    // range has no holes.
                    Debug.Assert((exceptID == NonIndex) || (newID - exceptID == 1));

                    // 데이터를 밀어 버린다.
                    vertices[newID] = vertices[i];
                    positions[newID] = positions[i];
                    if (IsBoneWeightsBufferEnabled)
                    {
                        boneWeights[newID] = boneWeights[i];
                    }

                    if (IsColorsEnabled)
                    {
                        colors[newID] = colors[i];
                    }

                    // Applied after the move, so it acts on the record at its new index.
                    vertices[newID].ApplyOffset(offsetBuffers);

                    exceptID = newID;
                    newValidSize++;
                }
            }

            Array.Resize(ref vertices, newValidSize);
            Array.Resize(ref positions, newValidSize);
            if (IsBoneWeightsBufferEnabled)
            {
                Array.Resize(ref boneWeights, newValidSize);
            }

            if (IsColorsEnabled)
            {
                Array.Resize(ref colors, newValidSize);
            }

            // The base pool then updates its own bookkeeping to the compacted count.
            ClearAndReduceSize(newValidSize);
        }

        /// <summary>
        /// For each alive vertex, looks up the old edge ID in EdgeIDMapper and stores the new edge
        /// ID it gives.
        /// </summary>
        public void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            for (int i = 0; i < vertices.Length; i++)
            {
                if (headers[i].alive)
                {
                    vertices[i].edge = idMapper.EdgeIDMapper[vertices[i].edge];
                }
            }
        }

        /// <summary>
        /// Offsets the ID, marks the header, and for an alive header copies the edge link (shifted
        /// by eOffset), the position and the bone weight. arrayValidSize becomes id + 1 on every
        /// call, so calls are expected in ascending ID order; Join calls it that way. Example:
        /// vOffset 10 and id 3 write slot 13 and set the valid size to 14. A dead header gets only
        /// its header set.
        /// </summary>
        public void Add(int id, EdElemHeader header, EdVertex vertex,
            Vector3 position, EdElemOffset elemOffset, BoneWeight boneWeight = new BoneWeight())
        {
            id += elemOffset.vOffset;

            arrayValidSize = id + 1;
            // The test is >=, so the pool grows as soon as the slot is the last index: with length
            // 14, id 13 gives a valid size of 14 and triggers growth.
            if (arrayValidSize >= vertices.Length)
            {
                SetNewSize();
            }

            InitHeader(id, header.alive);

            if (header.alive)
            {
                vertices[id].edge = vertex.edge + elemOffset.eOffset;

                positions[id] = position;

                if (IsBoneWeightsBufferEnabled)
                {
                    // An all-zero BoneWeight, the parameter's default, counts as "not supplied",
                    // and the bind default is used in its place.
                    if (boneWeight != new BoneWeight())
                    {
                        boneWeights[id] = boneWeight;
                    }
                    else
                    {
                        boneWeights[id] = defaultBindBoneWeight;
                    }
                }
            }
        }

        /// <summary>
        /// Marks the slot alive and sets the edge link and flags only; position, color and bone
        /// weight are left as they are, and id must already be within capacity.
        /// </summary>
        public void Deserialize(int id, int edgeID, EEdRenderableFlag renderableFlag)
        {
            InitHeader(id, alive: true);

            vertices[id].edge = edgeID;
            vertices[id].renderableFlags = renderableFlag;
        }

        /// <summary>
        /// Resizes the base headers, then every enabled array, to size.
        /// </summary>
        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);

            vertices = this.AllocArray(vertices, size, keepData);
            positions = this.AllocArray(positions, size, keepData);

            if (IsBoneWeightsBufferEnabled)
            {
                boneWeights = this.AllocArray(boneWeights, size, keepData);

                // A fresh allocation would hold all-zero weights, so every entry is filled with
                // the bind default.
                if (keepData == false)
                {
                    UMXArray.Array.Fill(boneWeights, defaultBindBoneWeight, 0, size);
                }
            }

            if (IsColorsEnabled)
            {
                colors = this.AllocArray(colors, size, keepData);
            }
        }

        /// <summary>
        /// An existing array of the wrong length is resized: the overlapping prefix is kept and any
        /// new tail gets defaultBindBoneWeight. Example: capacity 8 and length 6 keep entries 0–5
        /// and fill 6 and 7. After that the second check can fire only for a null array, which it
        /// allocates and fills entirely with the bind default.
        /// </summary>
        public void EnableBoneWeights()
        {
            activateBuffer |= EActivateBuffer.BoneWeight;
            if (boneWeights != null && boneWeights.Length != GetArrayCapacity())
            {
                var tempBoneWeights = new BoneWeight[GetArrayCapacity()];
                Array.Copy(boneWeights, tempBoneWeights, Math.Min(boneWeights.Length, tempBoneWeights.Length));
                for (int i = boneWeights.Length; i < tempBoneWeights.Length; ++i)
                {
                    tempBoneWeights[i] = defaultBindBoneWeight;
                }
                boneWeights = tempBoneWeights;
            }

            if ((boneWeights == null) || (boneWeights.Length != GetArrayCapacity()))
            {
                boneWeights = new BoneWeight[GetArrayCapacity()];
                for (int i = 0; i < boneWeights.Length; ++i)
                {
                    boneWeights[i] = defaultBindBoneWeight;
                }
            }
        }

        /// <summary>
        /// Merges duplicate bone indices into the earlier slot, checking the pairs in the order
        /// 0-1, 0-2, 0-3, 1-2, 1-3, 2-3. Example: indices (3, 3, 7, 3) with weights (0.5, 0.2, 0.2,
        /// 0.1) become (3, -1, 7, -1) with (0.8, 0, 0.2, 0). The total weight stays the same.
        /// </summary>
        public void ValidateBoneWeight()
        {
            if (IsBoneWeightsBufferEnabled)
            {
                for (int idx = 0; idx < vertices.Length; idx++)
                {
                    if (headers[idx].alive)
                    {
                        if ((boneWeights[idx].boneIndex0 == boneWeights[idx].boneIndex1) && (boneWeights[idx].weight1 > 0.0f))
                        {
                            boneWeights[idx].boneIndex1 = -1;
                            boneWeights[idx].weight0 += boneWeights[idx].weight1;
                            boneWeights[idx].weight1 = 0.0f;
                        }
                        if ((boneWeights[idx].boneIndex0 == boneWeights[idx].boneIndex2) && (boneWeights[idx].weight2 > 0.0f))
                        {
                            boneWeights[idx].boneIndex2 = -1;
                            boneWeights[idx].weight0 += boneWeights[idx].weight2;
                            boneWeights[idx].weight2 = 0.0f;
                        }
                        if ((boneWeights[idx].boneIndex0 == boneWeights[idx].boneIndex3) && (boneWeights[idx].weight3 > 0.0f))
                        {
                            boneWeights[idx].boneIndex3 = -1;
                            boneWeights[idx].weight0 += boneWeights[idx].weight3;
                            boneWeights[idx].weight3 = 0.0f;
                        }
                        if ((boneWeights[idx].boneIndex1 == boneWeights[idx].boneIndex2) && (boneWeights[idx].weight2 > 0.0f))
                        {
                            boneWeights[idx].boneIndex2 = -1;
                            boneWeights[idx].weight1 += boneWeights[idx].weight2;
                            boneWeights[idx].weight2 = 0.0f;
                        }
                        if ((boneWeights[idx].boneIndex1 == boneWeights[idx].boneIndex3) && (boneWeights[idx].weight3 > 0.0f))
                        {
                            boneWeights[idx].boneIndex3 = -1;
                            boneWeights[idx].weight1 += boneWeights[idx].weight3;
                            boneWeights[idx].weight3 = 0.0f;
                        }
                        if ((boneWeights[idx].boneIndex2 == boneWeights[idx].boneIndex3) && (boneWeights[idx].weight3 > 0.0f))
                        {
                            boneWeights[idx].boneIndex3 = -1;
                            boneWeights[idx].weight2 += boneWeights[idx].weight3;
                            boneWeights[idx].weight3 = 0.0f;
                        }

                        if ((boneWeights[idx].boneIndex0 == -1) &&
                            (boneWeights[idx].boneIndex1 == -1) &&
                            (boneWeights[idx].boneIndex2 == -1) &&
                            (boneWeights[idx].boneIndex3 == -1))
                        {
                            // Falls back to the static defaultBoneWeight, whereas RemapWeightIndex
                            // uses the per-instance bind weight.
                            boneWeights[idx] = defaultBoneWeight;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing while the flag is off. Otherwise it copies into a new array, and only when
        /// the length equals capacity, so later edits to the caller's array do not reach the pool.
        /// </summary>
        public void SetBoneWeights(BoneWeight[] newBoneWeights)
        {
            if ((activateBuffer & EActivateBuffer.BoneWeight) != EActivateBuffer.BoneWeight)
            {
                return;
            }

            Debug.Assert(newBoneWeights.Length == GetArrayCapacity());
            if ((newBoneWeights != null) && (newBoneWeights.Length == GetArrayCapacity()))
            {
                boneWeights = new BoneWeight[GetArrayCapacity()];
                Array.Copy(newBoneWeights, boneWeights, boneWeights.Length);
            }
        }

        /// <summary>
        /// Puts the given bone and its clamped weight into slot boneIndexOf, which must be 0 to 3.
        /// It then rescales the other slots around it and merges and compacts the result through
        /// ApplyBoneWeight.
        /// </summary>
        public void ControlBoneWeight(int id, int boneIndexOf, int boneIndex, float newWeight)
        {
            newWeight = Mathf.Clamp(newWeight, 0.0f, 1.0f);
            if (IsBoneWeightsBufferEnabled)
            {
                List<int> indices = new List<int>();
                List<float> weights = new List<float>();
                GetBoneWeight(id, ref indices, ref weights);

                indices[boneIndexOf] = boneIndex;
                weights[boneIndexOf] = newWeight;

                RecalculateBoneWeight(boneIndexOf, ref indices, ref weights);
                ApplyBoneWeight(id, indices, weights);
            }
        }

        /// <summary>
        /// Edits the weight of one bone, picking the slot for it. If the bone is already bound, its
        /// slot is used. Otherwise a zero weight is a no-op, the first zero-weight slot is taken,
        /// or failing that the slot with the smallest nonzero weight. For example, weights (0.5,
        /// 0.3, 0.1, 0.1) with no free slot pick slot 2, because the strict &lt; keeps the earlier
        /// of the tied slots.
        /// </summary>
        public void ControlBoneWeight(int id, int boneIndex, float newWeight)
        {
            newWeight = Mathf.Clamp(newWeight, 0.0f, 1.0f);
            if (IsBoneWeightsBufferEnabled)
            {
                List<int> indices = new List<int>();
                List<float> weights = new List<float>();
                GetBoneWeight(id, ref indices, ref weights);
                var indexOf = indices.IndexOf(boneIndex);

                if (indexOf == -1)
                {
                    if (newWeight == 0.0f)
                    {
                        return;
                    }

                    for (var i = 0; i < weights.Count; i++)
                    {
                        if (weights[i] == 0.0f)
                        {
                            indexOf = i;
                            break;
                        }
                    }

                    if (indexOf == -1)
                    {
                        float minWeight = 1;
                        for (var i = 0; i < weights.Count; i++)
                        {
                            if (weights[i] == 0.0f)
                            {
                                continue;
                            }

                            if (weights[i] < minWeight)
                            {
                                indexOf = i;
                                minWeight = weights[i];
                            }
                        }
                    }

                    indices[indexOf] = boneIndex;
                }

                weights[indexOf] = newWeight;
                RecalculateBoneWeight(indexOf, ref indices, ref weights);
                ApplyBoneWeight(id, indices, weights);
            }
        }

        /// <summary>
        /// Appends the four slots in order, so the lists must start empty for list positions 0–3 to
        /// match slots 0–3.
        /// </summary>
        private void GetBoneWeight(int id, ref List<int> indices, ref List<float> weights)
        {
            indices.Add(boneWeights[id].boneIndex0);
            weights.Add(boneWeights[id].weight0);

            indices.Add(boneWeights[id].boneIndex1);
            weights.Add(boneWeights[id].weight1);

            indices.Add(boneWeights[id].boneIndex2);
            weights.Add(boneWeights[id].weight2);

            indices.Add(boneWeights[id].boneIndex3);
            weights.Add(boneWeights[id].weight3);
        }

        /// <summary>
        /// Returns the weight of the first slot holding the bone, or -1 when no slot holds it; this
        /// keeps an absent bone apart from a bound bone with weight 0.
        /// </summary>
        public float GetBoneWeight(int id, int boneIndex)
        {
            if (boneWeights[id].boneIndex0 == boneIndex)
                return boneWeights[id].weight0;

            if (boneWeights[id].boneIndex1 == boneIndex)
                return boneWeights[id].weight1;

            if (boneWeights[id].boneIndex2 == boneIndex)
                return boneWeights[id].weight2;

            if (boneWeights[id].boneIndex3 == boneIndex)
                return boneWeights[id].weight3;

            return -1;
        }

        /// <summary>
        /// Keeps the locked slot's weight and spreads the rest, 1 − locked, over the other slots.
        /// Only other slots with a bone index count toward dimension and lastValidIndices. Example:
        /// weights (0.5, 0.3, 0.2, 0) with indices (4, 5, 6, -1), after slot 0 is set to 0.8, give
        /// a rest of 0.2 and a sum of 0.5. Slot 1 becomes 0.3·0.2/0.5 = 0.12 and slot 2 takes the
        /// remaining 0.08.
        /// </summary>
        private void RecalculateBoneWeight(int lockIndexOf, ref List<int> indices, ref List<float> weights)
        {
            float restWeight = 1.0f - weights[lockIndexOf];
            float sum = 0.0f;
            float remainingWeight = 0.0f;
            float dimension = 0.0f;
            int lastValidIndices = -1;

            for (var i = 0; i < indices.Count; i++)
            {
                if (lockIndexOf != i)
                {
                    if (weights[i] != 0.0f)
                        sum += weights[i];
                    if (indices[i] != NonIndex)
                    {
                        dimension++;
                        lastValidIndices = i;
                    }
                }
            }

            remainingWeight = restWeight;

            // No other slot has weight. The rest is shared equally among the other slots that hold
            // a bone, with the last one taking the remainder. If there are none, the locked slot
            // is forced to 1.
            if (sum == 0.0f)
            {
                if (dimension > 0.0f)
                {
                    for (var i = 0; i < indices.Count; i++)
                    {
                        if (lockIndexOf != i && indices[i] != NonIndex)
                        {
                            if (i == lastValidIndices)
                            {
                                weights[i] = Mathf.Max(0.0f, remainingWeight);
                            }
                            else
                            {
                                weights[i] = restWeight / dimension;
                                remainingWeight -= weights[i];
                            }
                        }
                    }
                }
                else
                {
                    weights[lockIndexOf] = 1.0f;
                }
            }
            else
            {
                // Rescales proportionally; the last valid slot takes whatever remains rather than
                // its scaled share, which absorbs float rounding.
                for (var i = 0; i < indices.Count; i++)
                {
                    if (lockIndexOf != i && weights[i] != 0.0f)
                    {
                        if (i == lastValidIndices)
                        {
                            weights[i] = Mathf.Max(0.0f, remainingWeight);
                        }
                        else
                        {
                            weights[i] = weights[i] * restWeight / sum;
                            remainingWeight -= weights[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes up to four bone/weight pairs into slots 0–3 in list order, and empties the slots
        /// after the list ends.
        /// </summary>
        public void SetBoneWeight(int id, List<int> indices, List<float> weights)
        {
            {
                // More than four pairs are cut to the four heaviest, in descending weight order;
                // the caller's lists are rewritten in place.
                if (weights.Count > 4)
                {
                    var top4Pair = indices.Zip(weights, (a, b) => new { a, b })
                        .ToDictionary(a => a.a, a => a.b)
                        .OrderByDescending(a => a.Value)
                        .Take(4)
                        .ToList();

                    indices.Clear();
                    weights.Clear();

                    indices.AddRange(top4Pair.Select(a => a.Key));
                    weights.AddRange(top4Pair.Select(a => a.Value));
                }
            }

            float sum = 0;
            for (var i = 0; i < weights.Count; i++)
            {
                if (weights[i] > 0.0f)
                    sum += weights[i];
            }

            // The last supplied slot gets 1 minus the weights before it rather than its own value.
            // Example: weights (0.5, 0.3, 0.4) store 0.5, 0.3 and 0.2.
            float remainingWeight = 1.0f;
            for (var i = 0; i < 4; i++)
            {
                int index = NonIndex;
                float weight = 0.0f;
                if (i < indices.Count)
                {
                    index = indices[i];
                    if (i == indices.Count - 1)
                    {
                        weight = remainingWeight;
                        remainingWeight = 0.0f;
                    }
                    else
                    {
                        weight = weights[i];
                        remainingWeight -= weight;
                    }
                }

                switch (i)
                {
                    case 0:
                        boneWeights[id].boneIndex0 = index;
                        boneWeights[id].weight0 = weight;
                        break;
                    case 1:
                        boneWeights[id].boneIndex1 = index;
                        boneWeights[id].weight1 = weight;
                        break;
                    case 2:
                        boneWeights[id].boneIndex2 = index;
                        boneWeights[id].weight2 = weight;
                        break;
                    case 3:
                        boneWeights[id].boneIndex3 = index;
                        boneWeights[id].weight3 = weight;
                        break;
                }
            }
        }

        /// <summary>
        /// Folds repeated bone indices into their first occurrence, then packs the slots that have
        /// a nonzero weight or a bone index to the front and empties the rest. The caller's lists
        /// are changed in place. Entries beyond the fourth kept one are dropped, because the switch
        /// has no case past 3.
        /// </summary>
        public void ApplyBoneWeight(int id, List<int> indices, List<float> weights)
        {
            int j = 0;

            for (var i = 0; i < indices.Count - 1; i++)
            {
                for (var k = i + 1; k < indices.Count; k++)
                {
                    if (indices[i] == indices[k] && indices[i] != NonIndex)
                    {
                        weights[i] += weights[k];
                        indices[k] = NonIndex;
                        weights[k] = 0f;
                    }
                }
            }

            for (var i = 0; i < indices.Count; i++)
            {
                if (weights[i] != 0.0f || indices[i] != NonIndex)
                {
                    switch (j)
                    {
                        case 0:
                            boneWeights[id].boneIndex0 = indices[i];
                            boneWeights[id].weight0 = weights[i];
                            break;
                        case 1:
                            boneWeights[id].boneIndex1 = indices[i];
                            boneWeights[id].weight1 = weights[i];
                            break;
                        case 2:
                            boneWeights[id].boneIndex2 = indices[i];
                            boneWeights[id].weight2 = weights[i];
                            break;
                        case 3:
                            boneWeights[id].boneIndex3 = indices[i];
                            boneWeights[id].weight3 = weights[i];
                            break;
                    }

                    j++;
                }
            }

            // When nothing was kept, j is still 0 here, so slot 0 becomes bone 0 at full weight;
            // otherwise only the unused trailing slots are cleared.
            for (; j < 4; j++)
            {
                switch (j)
                {
                    case 0:
                        boneWeights[id].boneIndex0 = 0;
                        boneWeights[id].weight0 = 1.0f;
                        break;
                    case 1:
                        boneWeights[id].boneIndex1 = -1;
                        boneWeights[id].weight1 = 0.0f;
                        break;
                    case 2:
                        boneWeights[id].boneIndex2 = -1;
                        boneWeights[id].weight2 = 0.0f;
                        break;
                    case 3:
                        boneWeights[id].boneIndex3 = -1;
                        boneWeights[id].weight3 = 0.0f;
                        break;
                }
            }
        }

        /// <summary>
        /// Leaves an empty array, so IsBoneWeightsDataEnabled turns false, and a later
        /// EnableBoneWeights rebuilds every entry as the bind default.
        /// </summary>
        public void ClearBoneWeights()
        {
            boneWeights = new BoneWeight[0];
            DisableBoneWeights();
        }

        /// <summary>
        /// Clears only the flag; the array and its data stay, so GetBoneWeight can still read them.
        /// </summary>
        public void DisableBoneWeights()
        {
            activateBuffer &= ~EActivateBuffer.BoneWeight;
        }

        /// <summary>
        /// Equality also covers a zero flag, which the mask test alone would never match: flag 0 is
        /// true only when the vertex has no flags set.
        /// </summary>
        public bool CheckRenderableFlag(int id, EEdRenderableFlag flag)
        {
            EEdRenderableFlag flags = GetRenderableFlags(id);
            return (flags == flag) || ((flags & flag) != 0);
        }

        /// <summary>
        /// Read-modify-write of the stored flags; bits other than flag are kept.
        /// </summary>
        public void EnableRenderableFlag(int id, EEdRenderableFlag flag)
        {
            var flags = GetRenderableFlags(id);
            flags |= flag;
            SetRenderableFlags(id, flags);
        }

        public void DisableRenderableFlag(int id, EEdRenderableFlag flag)
        {
            var flags = GetRenderableFlags(id);
            flags &= ~flag;
            SetRenderableFlags(id, flags);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetPos(int id, Vector3 pos)
        {
            positions[id] = pos;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Vector3 GetPos(int id)
        {
            return positions[id];
        }

        public void SetEdgeID(int id, int edgeID)
        {
            vertices[id].edge = edgeID;
        }

        public int GetEdgeID(int id)
        {
            return vertices[id].edge;
        }

        /// <summary>
        /// Ignored while colors are off; the property read may resize colors first.
        /// </summary>
        public void SetColor(int id, Color color)
        {
            if (IsColorsEnabled)
            {
                colors[id] = color;
            }
        }

        /// <summary>
        /// Colors off gives the shared defaultColor, white unless it has been reassigned, instead
        /// of reading the array.
        /// </summary>
        public Color GetColor(int id)
        {
            if (IsColorsEnabled)
            {
                return colors[id];
            }

            return defaultColor;
        }

        /// <summary>
        /// Ignored while bone weights are off.
        /// </summary>
        public void SetBoneWeight(int id, BoneWeight boneWeight)
        {
            if (IsBoneWeightsBufferEnabled)
            {
                boneWeights[id] = boneWeight;
            }
        }

        /// <summary>
        /// When the flag is off, this logs a warning and returns an all-zero weight only if the
        /// array is null; otherwise it still reads the stored array.
        /// </summary>
        public BoneWeight GetBoneWeight(int id)
        {
            if (!IsBoneWeightsBufferEnabled)
            {
                Debug.LogWarning("BoneWeight is disabled.");

                if (boneWeights == null)
                {
                    return new BoneWeight();
                }
            }

            return boneWeights[id];
        }

        public void SetRenderableFlags(int id, EEdRenderableFlag flags)
        {
            vertices[id].renderableFlags = flags;
        }

        public EEdRenderableFlag GetRenderableFlags(int id)
        {
            return vertices[id].renderableFlags;
        }
    }
}
