/*
 * Turns a hotspot layout into an overlay EdMesh with one quad face per hotspot rectangle and draws
 * it in UV space through EditorMeshes. Build clears the mesh and adds four vertices and four UVs
 * for each layout. It skips any layout that does not have exactly four UVs and also deletes such
 * layouts from the caller's list. It then marks every build hint dirty so EditorMeshes regenerates
 * its draw data. Render only draws what the last Build produced.
 */
using System.Collections.Generic;
using Zenrovik.UModeler;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
public class CyneZaHotspotMesh
{
    [SerializeField]
    private EdMesh edMesh;
    private EditorMeshes editorMeshes = new EditorMeshes();

    public EditorMeshes EditorMeshes => editorMeshes;

    public void InitOverlay()
    {
        if (edMesh == null)
        {
            edMesh = ScriptableObject.CreateInstance<EdMesh>();
        }

        if (editorMeshes == null)
        {
            editorMeshes = new EditorMeshes();
        }

        // Sets up the UV view mode to draw edges and faces; the second argument limits it to
        // faces.
        editorMeshes.SetUVMode(EditorMeshes.DrawMode.Edge | EditorMeshes.DrawMode.Face,EditorMeshes.DrawMode.Face);
    }

    public void Render(Matrix4x4 tm, Rect viewPort,EdElemSelection edElemSelection)
    {
        editorMeshes.UVRender(tm, viewPort, edMesh,edElemSelection);
    }

    public void Build(CyneZaHotspot hotspotLayout)
    {
        // InitOverlay runs first, so Build also works when the overlay was never initialized or
        // lost its references.
        InitOverlay();
        edMesh.Empty();
        List<int> vertexIDs = new List<int>();
        List<int> uvIDs = new List<int>();

        foreach (var layout in hotspotLayout.hotspotLayouts)
        {
            vertexIDs.Clear();
            uvIDs.Clear();
            foreach (var uv in layout.hotspotUVs)
            {
                // Vertex positions don't matter for a UV overlay, so every vertex sits at the
                // origin. The UV is created unbound and then linked to its vertex explicitly.
                var vertexID = edMesh.CreateVertex(Vector3.zero);
                var uvID = edMesh.CreateUV(uv, -1);
                edMesh.UVPool.SetVertexID(uvID, vertexID);
                vertexIDs.Add(vertexID);
                uvIDs.Add(uvID);
            }

            if (vertexIDs.Count == 4)
            {
                edMesh.CreateFace(vertexIDs, uvIDs);
            }
            else
            {
                Debug.LogError($"Wrong Layout. Delete.");
            }
        }

        // Layouts that were skipped above are removed from hotspotLayouts itself, so the caller's
        // data loses them.
        hotspotLayout.hotspotLayouts.RemoveAll(a => !(a.hotspotUVs.Count == 4));

        // The version refresh and the dirty hints make EditorMeshes.Build regenerate everything
        // instead of reusing cached data from an earlier build.
        edMesh.BuildVersion.RefreshVersion(EdBuildHint.All);
        edMesh.MeshCache.MarkAllHints(EdBuildHint.All);
        editorMeshes.Build(edMesh, null);
    }

    public void UpdateSelection()
    {

    }
}
}
