/*
 * Splits one editable mesh into several objects with undo. Part 0 stays in the original. For every
 * later part, a duplicate is made from that part's face list, those faces are removed from the
 * original, and the copy's pivot is moved to its centre before it is rebuilt. The original is then
 * re-pivoted unless it is the parent transform, then rebuilt. Every resulting GameObject is
 * returned for selection, with the original first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class SeparatePartsUndoExecutor
    {
        public static void SeparateParts(CyneZaEditableMesh modelerMesh, Transform parentTransform, List<List<int>> separateParts,
            out Object[] selectingObjects)
        {
            // The whole EdMesh is recorded before the loop below removes faces from it.
            GameObjectDelegate.RecordCompleteObject(modelerMesh.GetEdMesh(), "Separate Parts");

            List<CyneZaEditableMesh> selectingPartMeshes = new List<CyneZaEditableMesh>();
            selectingPartMeshes.Add(modelerMesh);

            // Starting at 1 keeps the first part in the original. With one part or none, the loop
            // does nothing and only the rebuild of the original runs.
            for (int i = 1; i < separateParts.Count; ++i)
            {
                CyneZaEditableMesh newMesh = DuplicateNewCyneZaEditableMeshUndoExecutor.Duplicate(modelerMesh, parentTransform, separateParts[i]);
                KillFacesUndoExecutor.KillFaces(modelerMesh, separateParts[i]);

                GameObjectDelegate.RecordObject(newMesh.transform, "Separate Parts");
                EdMeshUtility.MovePivot(newMesh, EdMeshUtility.CalculateCenter(newMesh));
                newMesh.Build(true);
                newMesh.GetEdMesh().BuildBVH();

                selectingPartMeshes.Add(newMesh);
            }

            if (modelerMesh.transform != parentTransform)
            {
                GameObjectDelegate.RecordObject(modelerMesh.transform, "Separate Parts");
                EdMeshUtility.MovePivot(modelerMesh, EdMeshUtility.CalculateCenter(modelerMesh));
            }
            modelerMesh.GetEdMesh().BuildBVH();
            BuildUndoExecutor.Build(modelerMesh, EdBuildHint.All, true);

            selectingObjects = ToObjectArray(selectingPartMeshes);
        }

        private static Object[] ToObjectArray(List<CyneZaEditableMesh> meshList)
        {
            List<Object> objectList = new List<Object>();

            foreach (var modelerMesh in meshList)
            {
                objectList.Add(modelerMesh.gameObject);
            }

            return objectList.ToArray();
        }

    }
}
