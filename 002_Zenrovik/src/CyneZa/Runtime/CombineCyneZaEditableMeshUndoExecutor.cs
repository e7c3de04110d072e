/*
 * Merges several editable meshes into one new GameObject with undo support. Each source is
 * collapsed, baked into world space with its own transform, and joined into the new mesh with its
 * materials remapped. The new mesh adopts the first current material it finds, is rebuilt and is
 * registered for undo. Children that are not themselves sources are moved under the new object.
 * The sources are then destroyed deepest first, and the BVH is rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CombineCyneZaEditableMeshUndoExecutor
    {
        public static CyneZaEditableMesh CombineCyneZaEditableMesh(CyneZaEditableMesh[] modelers)
        {
            // The new object takes the first source's name, so an empty array throws here.
            var newMesh = new GameObject(modelers[0].gameObject.name);
            CyneZaEditableMesh combinedModelerMesh = newMesh.AddComponent<CyneZaEditableMesh>();
            Material currentMaterial = null;
            combinedModelerMesh.Modifiers.CurrentIndex = -1;

            foreach (CyneZaEditableMesh modelerMesh in modelers)
            {
                EdMesh edMesh = modelerMesh.GetCollapseMesh(0);
                Matrix4x4 mat = modelerMesh.transform.localToWorldMatrix;
                // Baking localToWorldMatrix into the vertices lets the join use identity, so every
                // part keeps its world placement under the new object's default transform.
                EdMeshUtility.TransformMatrix4X4(edMesh, mat);

                combinedModelerMesh.GetEdMesh().Join(edMesh, combinedModelerMesh.SourceMesh.JoinMaterial(modelerMesh.Materials.ToList()), Matrix4x4.identity);

                // Only the first source that has a current material (index not -1) decides; later
                // sources can't override it.
                if (currentMaterial == null && modelerMesh.GetCurrentMaterialIndex() != -1)
                {
                    currentMaterial = modelerMesh.Materials.CurrentItem;
                }
            }

            if (currentMaterial != null)
            {
                combinedModelerMesh.Materials.CurrentItem = currentMaterial;
            }
            else if (combinedModelerMesh.Materials.Count > 0)
            {
                combinedModelerMesh.Materials.CurrentItem = combinedModelerMesh.Materials[0];
            }

            combinedModelerMesh.GetEdMesh().InvalidateCache();
            combinedModelerMesh.GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            combinedModelerMesh.Build(true);

            GameObjectDelegate.CreateObject(newMesh, null, true, "Combine CyneZa Object");

            // The set of source transforms lets the next loop skip sources that are nested under
            // other sources, because those are destroyed rather than reparented.
            HashSet<Transform> children = new HashSet<Transform>();
            foreach (var item in modelers)
            {
                children.Add(item.transform);
            }

            for (int i = 0; i < modelers.Length; i++)
            {
                // The children are copied to a list first, because reparenting changes the child
                // collection while it is being walked.
                foreach (Transform item in modelers[i].transform.Cast<Transform>().ToList())
                {
                    if (!children.Contains(item))
                    {
                        Runtime.GameObjectDelegate.SetTransformParent(item, newMesh.transform, true, "Set New Parent");
                    }
                }
            }

            // Deepest sources go first, so a nested source is destroyed on its own before its
            // ancestor is destroyed.
            foreach (var item in modelers.OrderByDescending(item => GetDepth(item)))
            {
                GameObjectDelegate.DestroyObject(item.gameObject);
            }

            // Rebuild bvh so faces has been changed
            combinedModelerMesh.GetEdMesh().BuildBVH();

            return combinedModelerMesh;
        }

        /// <summary>
        /// Counts ancestors up to the scene root: a root object has depth 0 and its child has depth
        /// 1.
        /// </summary>
        private static int GetDepth(CyneZaEditableMesh modelerMesh)
        {
            int depth = 0;
            for (Transform currEntity = modelerMesh.gameObject.transform.parent; currEntity != null; currEntity = currEntity.parent)
            {
                ++depth;
            }
            return depth;
        }
    }
}
