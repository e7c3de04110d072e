/*
 * Creates a new scene object holding copies of selected faces of a source editable mesh. It is
 * placed at the source's transform, shifted by an offset and turned by an extra rotation.
 * LinearArray passes the identity rotation and RadialArray passes its own, and both share Array.
 * Vertices and UVs are copied in the source's local space, so the placement comes only from the
 * new object's transform. The new mesh is built and given a BVH before
 * GameObjectDelegate.CreateObject receives it with the chosen parent.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Zenrovik.CyneZa.Runtime
{
    public class ArrayNewCyneZaEditableMeshUndoExecutor
    {
        public static CyneZaEditableMesh LinearArray(CyneZaEditableMesh sourceModelerMesh, Vector3 offset, List<int> arrayFaceIDs)
        {
            return Array(sourceModelerMesh, offset, Quaternion.identity, arrayFaceIDs);
        }
        public static CyneZaEditableMesh RadialArray(CyneZaEditableMesh sourceModelerMesh, Vector3 offset, Quaternion rot, List<int> arrayFaceIDs)
        {
            return Array(sourceModelerMesh, offset, rot, arrayFaceIDs);
        }
       private static CyneZaEditableMesh Array(CyneZaEditableMesh sourceModelerMesh, Vector3 offset, Quaternion rot, List<int> arrayFaceIDs)
        {
            var sourceEdMesh = sourceModelerMesh.GetEdMesh();
            var newGameObject = new GameObject(sourceModelerMesh.gameObject.name);
            var parent = sourceModelerMesh.gameObject.transform.parent;
            // When the new GameObject's scene differs from the source's, the source itself becomes
            // the parent instead of the source's parent.
            if (newGameObject.scene != sourceModelerMesh.gameObject.scene)
            {
                parent = sourceModelerMesh.gameObject.transform;
            }
            // offset is added in world space, while rot is multiplied after the source rotation
            // and so turns the copy in the source's local frame.
            newGameObject.transform.position = sourceModelerMesh.transform.position + offset;
            newGameObject.transform.rotation = sourceModelerMesh.gameObject.transform.rotation * rot;
            newGameObject.transform.localScale = sourceModelerMesh.gameObject.transform.localScale;

            var newMesh = newGameObject.AddComponent<CyneZaEditableMesh>();
            var newEdMesh = newMesh.GetEdMesh();
            newMesh.Modifiers.CurrentIndex = -1;

            //copy material
            if (sourceModelerMesh.Materials != null)
            {
                // Clears the new component's list first so it ends up with the source's entries,
                // in the same order.
                newMesh.Materials.Clear();
                foreach (var mat in sourceModelerMesh.Materials)
                {
                    newMesh.Materials.Add(mat);
                }
            }
            // These maps span all selected faces, so a vertex or UV shared by two selected faces
            // is created once and the copied faces stay connected; faces not in arrayFaceIDs are
            // not copied.
            var newVertexIDMap = new Dictionary<int, int>();
            var newUVIDMap = new Dictionary<int, int>();
            var newFaceLoop = new List<int>();
            var newFaceUV = new List<int>();
            foreach (var arrayFaceID in arrayFaceIDs)
            {
                EdFaceHelper wingFaceHelper = new EdFaceHelper(sourceEdMesh, arrayFaceID);
                newFaceLoop.Clear();
                newFaceUV.Clear();
                foreach (var loopID in new FaceLoopIter(sourceEdMesh, arrayFaceID, false))
                {
                    EdLoopHelper loopHelper = new EdLoopHelper(sourceEdMesh, loopID);

                    if (!newVertexIDMap.ContainsKey(loopHelper.VertexID))
                    {
                        newVertexIDMap.Add(loopHelper.VertexID, newEdMesh.CreateVertex(loopHelper.VertexPos));
                    }
                    newFaceLoop.Add(newVertexIDMap[loopHelper.VertexID]);

                    if (wingFaceHelper.IsUnwrapped)
                    {
                        // A corner with no UV in an unwrapped face records -1, so the whole face
                        // can be checked once its walk is done.
                        if (loopHelper.UVID == -1)
                        {
                            newFaceUV.Add(-1);
                        }
                        else
                        {
                            if (!newUVIDMap.ContainsKey(loopHelper.UVID))
                            {
                                var uvID = newEdMesh.CreateUV(loopHelper.UV, -1);
                                newEdMesh.UVPool.SetVertexID(uvID, newVertexIDMap[loopHelper.VertexID]);
                                newUVIDMap.Add(loopHelper.UVID, uvID);
                            }
                            newFaceUV.Add(newUVIDMap[loopHelper.UVID]);
                        }
                    }

                }
                // for unmapping case
                if (newFaceUV.Contains(-1))
                {
                    // If any corner lacked a UV, the face gets an empty UV list and is marked not
                    // unwrapped instead of keeping partial UVs.
                    newFaceUV.Clear();
                    var newFaceID = newEdMesh.CreateFace(newFaceLoop, wingFaceHelper.IsUnwrapped ? newFaceUV : null);
                    var newFaceHelper = new EdFaceHelper(newEdMesh, newFaceID);
                    newFaceHelper.InheritFace(wingFaceHelper);
                    newFaceHelper.IsUnwrapped = false;
                }
                else
                {
                    var newFaceID = newEdMesh.CreateFace(newFaceLoop, wingFaceHelper.IsUnwrapped ? newFaceUV : null);
                    var newFaceHelper = new EdFaceHelper(newEdMesh, newFaceID);
                    newFaceHelper.InheritFace(wingFaceHelper);
                }

            }

            // Cache invalidation, Build and BuildBVH run before CreateObject, so the mesh is
            // complete when the object is handed over.
            newEdMesh.InvalidateCache();
            newMesh.Build(true);
            newEdMesh.BuildBVH();
            GameObjectDelegate.CreateObject(newGameObject, parent, true, "LinearArray CyneZa Object");
            return newMesh;
        }
    }
}
