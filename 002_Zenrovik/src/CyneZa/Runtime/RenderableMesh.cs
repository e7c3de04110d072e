/*
 * Keeps a Unity Mesh and the renderer components on an editable mesh's GameObject in step. Init
 * binds to the GameObject and picks skinned or plain rendering. It reuses a mesh already on the
 * components or creates a dynamic one, then UpdateMeshRenderer keeps only the matching renderer
 * kind and destroys the other. Materials passed to SetMaterials are remembered and reapplied
 * whenever the renderer is rebound. Duplicate and SetOldRenderableMesh copy geometry from another
 * instance into this one's own Mesh. The GameObject, transform and renderer are not serialized and
 * are set only by Init, so renderer methods need Init to have run first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class RenderableMesh
    {
        #region Serialized Fields
        [SerializeField] string name;
        [SerializeField] bool skinnedMesh;
        [SerializeField] Mesh sharedMesh;
        /// <summary>
        /// Reset to default by Duplicate and copied across by SetOldRenderableMesh.
        /// </summary>
        [SerializeField] EdBuildVersion buidVersion;
        #endregion Serialized Fields

        #region Non-Serialized Fields
        GameObject gameObject;
        /// <summary>
        /// Becomes true on the first SetMaterials. Until then UpdateMeshRenderer leaves the
        /// renderer's materials untouched.
        /// </summary>
        bool materialsInitialize;
        public Transform transform { get; private set; }
        public Renderer MeshRendererInst { get; private set; }

        /// <summary>
        /// Prefix for the object name. Guid "abc" gives "UM_OperatedMesh_abc", and a mesh created
        /// by Init is named "UM_OperatedMesh_abc_mesh".
        /// </summary>
        public static string UMX_MeshOperatedMeshString = "UM_OperatedMesh_";

        List<Material> rendererMaterials = new List<Material>();
        #endregion

        #region Properites
        public Mesh SharedMesh
        {
            // Adopts a different non-null mesh found on the current component, so a mesh
            // reassigned from outside is picked up. A null on the component never clears the
            // cached field.
            get
            {
                var skin = MeshRendererInst as SkinnedMeshRenderer;
                if (skin != null)
                {
                    if (skin != null && sharedMesh != skin.sharedMesh && skin.sharedMesh != null)
                    {
                        sharedMesh = skin.sharedMesh;
                    }
                }
                else
                {
                    var meshFilter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                    if (meshFilter != null && sharedMesh != meshFilter.sharedMesh && meshFilter.sharedMesh != null)
                    {
                        sharedMesh = meshFilter.sharedMesh;
                    }
                }

                return sharedMesh;
            }
        }

        public int MaterialCount
        {
            get { return rendererMaterials.Count; }
        }
        public bool SkinnedMesh
        {
            get { return skinnedMesh; }
            // Changing the flag rebuilds the renderer components at once.
            set
            {
                skinnedMesh = value;
                UpdateMeshRenderer();
            }
        }

        public bool IsInialize
        {
            // Checks only the transform and the cached mesh. IsValid also requires a renderer.
            get { return transform != null && sharedMesh != null; }
        }
        public bool EnableRenderer
        {
            // Does nothing while no renderer is bound.
            set
            {
                if (MeshRendererInst != null)
                {
                    MeshRendererInst.enabled = value;
                }
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Replaces only the cached field. Components receive it in UpdateMeshRenderer only where
        /// their mesh slot is empty.
        /// </summary>
        public void SetSharedMesh(Mesh inSharedMesh)
        {
            sharedMesh = inSharedMesh;
        }
        #endregion Function

        #region Constructors
        public RenderableMesh()
        {
        }
        public RenderableMesh(CyneZaEditableMesh modelerMesh, string guid)
        {
            Init(modelerMesh, guid);
        }
        #endregion Constructors

        #region Functions
        #region Init/Duplicate
        /// <summary>
        /// Skinned rendering follows the source mesh's rigging flag when there is a source,
        /// otherwise the model's own flag. An already set sharedMesh, such as a deserialized one,
        /// is kept. Otherwise the MeshFilter mesh is preferred over the SkinnedMeshRenderer mesh.
        /// </summary>
        public void Init(CyneZaEditableMesh modelerMesh, string guid)
        {
            name = UMX_MeshOperatedMeshString + guid;
            gameObject = modelerMesh.gameObject;
            transform = gameObject.transform;
            skinnedMesh = modelerMesh.SourceMesh != null ? modelerMesh.SourceMesh.GetEdMesh().IsRiggingMeshEnabled() : modelerMesh.IsRiggingEnabled;

            if (sharedMesh == null)
            {
                var meshFilter = gameObject.GetComponent<MeshFilter>();
                var meshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                if (meshFilter != null && meshFilter.sharedMesh != null)
                {
                    sharedMesh = meshFilter.sharedMesh;
                }
                else if (meshRenderer != null && meshRenderer.sharedMesh != null)
                {
                    sharedMesh = meshRenderer.sharedMesh;
                }
                else
                {
                    var newMesh = new Mesh();
                    // Hints to Unity that the mesh will be rewritten often.
                    newMesh.MarkDynamic();
                    newMesh.name = name + "_mesh";
                    sharedMesh = newMesh;
                }
            }

            UpdateMeshRenderer();
            // Safe because UpdateMeshRenderer always leaves MeshRendererInst set, adding a
            // component when none exists.
            MeshRendererInst.sortingOrder = 0;
        }

        public void Duplicate(CyneZaEditableMesh destModelerMesh, CyneZaEditableMesh sourceModelerMesh, string destGuid)
        {
            // The source mesh is fetched before anything is cleared, in case it is one of the
            // objects being cleared.
            Mesh temporatyMesh = null;
            if (sourceModelerMesh != null && sourceModelerMesh.GetRenderableMesh() != null)
            {
                temporatyMesh = sourceModelerMesh.GetRenderableMesh().SharedMesh;
            }

            // Clearing the cached mesh and both component slots makes Init create a fresh Mesh
            // rather than reuse one already on the destination.
            sharedMesh = null;
            if (destModelerMesh.gameObject.TryGetComponent<MeshFilter>(out var destMeshFilder))
            {
                destMeshFilder.sharedMesh = null;
            }
            if (destModelerMesh.gameObject.TryGetComponent<SkinnedMeshRenderer>(out var destSkinRenderer))
            {
                destSkinRenderer.sharedMesh = null;
            }

            // Forces UpdateMeshRenderer to bind to the destination's components.
            MeshRendererInst = null;
            buidVersion = default(EdBuildVersion);

            Init(destModelerMesh, destGuid);
            if (temporatyMesh != null)
            {
                DuplicateMesh(temporatyMesh);
            }
        }
        private void DuplicateMesh(Mesh sourceSharedMesh)
        {
            // Copies into the existing Mesh object, so components that reference it see the new
            // data. Clear runs first so old triangles cannot index past a shorter vertex list.
            if (sharedMesh != null && sourceSharedMesh != null && sourceSharedMesh.vertices != null)
            {
                sharedMesh.Clear();
                // The index format is set before triangles so sources with more than 65535
                // vertices keep 32-bit indices.
                sharedMesh.indexFormat = sourceSharedMesh.indexFormat;
                sharedMesh.SetVertices(sourceSharedMesh.vertices);
                sharedMesh.SetNormals(sourceSharedMesh.normals);
                sharedMesh.SetTangents(sourceSharedMesh.tangents);
                sharedMesh.bounds = sourceSharedMesh.bounds;

                if (sourceSharedMesh.uv != null) { sharedMesh.SetUVs(0, sourceSharedMesh.uv); }
                if (sourceSharedMesh.uv2 != null) { sharedMesh.SetUVs(1, sourceSharedMesh.uv2); }
                if (sourceSharedMesh.uv3 != null) { sharedMesh.SetUVs(2, sourceSharedMesh.uv3); }
                if (sourceSharedMesh.uv4 != null) { sharedMesh.SetUVs(3, sourceSharedMesh.uv4); }
                if (sourceSharedMesh.uv5 != null) { sharedMesh.SetUVs(4, sourceSharedMesh.uv5); }
                if (sourceSharedMesh.uv6 != null) { sharedMesh.SetUVs(5, sourceSharedMesh.uv6); }
                if (sourceSharedMesh.uv7 != null) { sharedMesh.SetUVs(6, sourceSharedMesh.uv7); }
                if (sourceSharedMesh.uv8 != null) { sharedMesh.SetUVs(7, sourceSharedMesh.uv8); }

                sharedMesh.boneWeights = sourceSharedMesh.boneWeights;
                sharedMesh.bindposes = sourceSharedMesh.bindposes;
                // The submesh count must be set before SetTriangles is called for each submesh
                // index.
                sharedMesh.subMeshCount = sourceSharedMesh.subMeshCount;
                for (int i = 0; i < sourceSharedMesh.subMeshCount; i++)
                {
                    sharedMesh.SetTriangles(sourceSharedMesh.GetTriangles(i), i);
                }
            }
        }
#endregion Init/Duplicate

#region MeshRenderer Functions
        public void UpdateMeshRenderer()
        {
            Renderer meshRenderer;
            if (skinnedMesh)
            {
                var skinnedRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                meshRenderer = skinnedRenderer;

                // Fills only an empty slot and never overwrites a mesh already present. The
                // SharedMesh getter then adopts that mesh.
                if (skinnedRenderer != null && skinnedRenderer.sharedMesh == null)
                {
                    skinnedRenderer.sharedMesh = sharedMesh;
                }

                var existingMeshRenderer = gameObject.GetComponent<MeshRenderer>();
                var existingMeshFilter = gameObject.GetComponent<MeshFilter>();
                // DestroyImmediate removes the other renderer kind at once, so the GameObject
                // never holds both.
                if (existingMeshRenderer != null) { UnityEngine.Object.DestroyImmediate(existingMeshRenderer); }
                if (existingMeshFilter != null) { UnityEngine.Object.DestroyImmediate(existingMeshFilter); }
            }
            else
            {
                var meshFilter = gameObject.GetComponent<MeshFilter>();
                meshRenderer = gameObject.GetComponent<MeshRenderer>();

                if (meshFilter != null && meshFilter.sharedMesh == null)
                {
                    meshFilter.sharedMesh = sharedMesh;
                }

                var existingRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();
                if (existingRenderer != null) { UnityEngine.Object.DestroyImmediate(existingRenderer); }
            }

            // Drops a cached renderer that no longer matches the kind found, for example after
            // SkinnedMesh is switched.
            if (MeshRendererInst != null && MeshRendererInst != meshRenderer)
            {
                MeshRendererInst = null;
            }

            if (meshRenderer != null)
            {
                // Re-enables the renderer, undoing an earlier EnableRenderer false.
                meshRenderer.enabled = true;
            }

            if (MeshRendererInst == null)
            {
                if (meshRenderer == null)
                {
                    if (skinnedMesh)
                    {
                        var skinnedRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
                        skinnedRenderer.sharedMesh = sharedMesh;
                        meshRenderer = skinnedRenderer;
                    }
                    else
                    {
                        var meshFilter = gameObject.GetComponent<MeshFilter>();
                        if (meshFilter == null) { meshFilter = gameObject.AddComponent<MeshFilter>(); }
                        meshFilter.sharedMesh = sharedMesh;

                        meshRenderer = gameObject.AddComponent<MeshRenderer>();
                    }
                    meshRenderer.sortingOrder = 0;
                }
                MeshRendererInst = meshRenderer;
            }

            // Reapplies the remembered list to the renderer that may have just been rebound.
            if (materialsInitialize)
            {
                MeshRendererInst.materials = rendererMaterials.ToArray();
            }
        }
        /// <summary>
        /// Keeps a copy of the list for later rebinds. The renderer is assigned only when the count
        /// or any element differs; passing the same two materials again assigns nothing.
        /// MeshRendererInst must already be set.
        /// </summary>
        public void SetMaterials(Material[] materials)
        {
            var materialChanged = false;

            rendererMaterials.Clear();
            rendererMaterials.AddRange(materials);
            materialsInitialize = true;

            if (materials.Length != MeshRendererInst.sharedMaterials.Length)
            {
                materialChanged = true;
            }
            else
            {
                for (int i = 0; i < materials.Length; i++)
                {
                    if (MeshRendererInst.sharedMaterials[i] != materials[i])
                    {
                        materialChanged = true;
                        break;
                    }
                }
            }

            if (materialChanged)
            {
                MeshRendererInst.sharedMaterials = materials;
            }
        }
#endregion MeshRenderer Functions

        public bool IsValid()
        {
            return IsInialize && MeshRendererInst != null;
        }

        public void Destroy(bool bImmediateDestroy)
        {
            // Only empties the geometry. The Mesh object and the components stay in place.
            if (sharedMesh != null)
            {
                sharedMesh.Clear();
            }
        }

        public void SetOldRenderableMesh(RenderableMesh source)
        {
            name = source.name;
            skinnedMesh = source.skinnedMesh;
            // Geometry is copied only when the two resolve to different Mesh objects, because
            // copying onto itself would Clear the source before reading it. The skinned flag is
            // copied without rebuilding the components.
            if (source.SharedMesh != SharedMesh)
            {
                DuplicateMesh(source.SharedMesh);
            }
            buidVersion = source.buidVersion;
        }

        public RenderableMesh Clone(RenderableMesh cloned)
        {
            // Copies only the name into the given instance and returns it.
            cloned.name = name;
            return cloned;
        }

        public int GetSubmeshCount()
        {
            // Reads the cached field directly, so sharedMesh must be set.
            return sharedMesh.subMeshCount;
        }
        #endregion Functions
    }
}
