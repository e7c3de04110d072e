/*
 * Builds a new scene object that holds an editable mesh made from an existing EdMesh. It places
 * the object with the given matrix, joins the materials and brings the mesh data in. It then
 * rebuilds the mesh and registers the object through GameObjectDelegate.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CreateCyneZaEditableMeshUndoExecuteor
    {
        public static CyneZaEditableMesh CreateCyneZaEditableMesh(
            EdMesh edMesh, UMXTRS modelerMatrix, List<Material> materials, string cyneZaName)
        {
            GameObject cyneZa = new GameObject(cyneZaName);

            var modelerMesh = cyneZa.AddComponent<CyneZaEditableMesh>();
            modelerMatrix.SetTransformData(cyneZa.transform);

            modelerMesh.Modifiers.CurrentIndex = -1;
            modelerMesh.SourceMesh.JoinMaterial(materials);
            // The first material is selected only when at least one exists; an empty list leaves
            // CurrentItem unchanged.
            if (modelerMesh.Materials.Count > 0)
            {
                modelerMesh.Materials.CurrentItem = modelerMesh.Materials[0];
            }

            edMesh.Copy(modelerMesh.GetEdMesh());
            // After the mesh data is copied, the cache is invalidated so no stale cached values
            // survive. Loop positions and UVs are then recomputed before Build.
            modelerMesh.GetEdMesh().InvalidateCache();
            modelerMesh.GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);

            modelerMesh.Build(false);

            GameObjectDelegate.CreateObject(cyneZa, null, true, "Boolean CyneZa Object");

            return modelerMesh;
        }
    }
}
