/*
 * Copies chosen faces of one editable mesh into a new game object with its own editable mesh. The
 * new object gets the source's position, rotation, local scale and materials. Each face is rebuilt
 * loop by loop. Source vertices and UVs are created once each through old-to-new ID dictionaries,
 * so elements shared in the source stay shared in the copy. The holes of each face are rebuilt the
 * same way and attached to the new face. Once all faces exist, the cache is invalidated, the mesh
 * and its BVH are built, and the object is registered under the parent.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class DuplicateNewCyneZaEditableMeshUndoExecutor
    {
        public static CyneZaEditableMesh Duplicate(CyneZaEditableMesh sourceModelerMesh, Transform parentTransform, List<int> duplicateFaceIDs)
        {
            EdMesh mesh = sourceModelerMesh.GetEdMesh();

            GameObject newGameObject = new GameObject("CyneZa Object");
            // The name passed to the constructor is replaced at once by a name generated from the
            // source object's name and the parent.
            newGameObject.name = UMXNameUtility.GenerateNewName(parentTransform, sourceModelerMesh.gameObject.name);
            newGameObject.transform.position = sourceModelerMesh.gameObject.transform.position;
            newGameObject.transform.rotation = sourceModelerMesh.gameObject.transform.rotation;
            newGameObject.transform.localScale = sourceModelerMesh.gameObject.transform.localScale;
            CyneZaEditableMesh newEditableMesh = newGameObject.AddComponent<CyneZaEditableMesh>();
            EdMesh newMesh = newEditableMesh.GetEdMesh();
            newEditableMesh.Modifiers.CurrentIndex = -1;

            // The default material list of the new component is replaced only when the source has
            // a list.
            if (sourceModelerMesh.Materials != null)
            {
                newEditableMesh.Materials.Clear();
                foreach (var material in sourceModelerMesh.Materials)
                    newEditableMesh.Materials.Add(material);
            }

            // These maps span all faces. Two quads sharing an edge therefore produce 6 new
            // vertices, not 8.
            var oldVertIDNewVertIDDic = new Dictionary<int, int>();
            var oldUVIDNewUVIDDic = new Dictionary<int, int>();

            List<int> vertIDs = new List<int>();
            List<int> uvids = new List<int>();
            foreach (int faceid in duplicateFaceIDs)
            {
                var faceHelper = new EdFaceHelper(mesh, faceid);

                // The lists are reused for each face, so they are emptied before its loops are
                // read.
                vertIDs.Clear();
                uvids.Clear();

                foreach (int loopID in new FaceLoopIter(mesh, faceid))
                {
                    var loopHelper = new EdLoopHelper(mesh, loopID);
                    if (!oldVertIDNewVertIDDic.ContainsKey(loopHelper.VertexID))
                    {
                        oldVertIDNewVertIDDic.Add(loopHelper.VertexID, newMesh.CreateVertex(loopHelper.VertexPos));
                    }
                    vertIDs.Add(oldVertIDNewVertIDDic[loopHelper.VertexID]);

                    // UVs are gathered only for unwrapped faces. For other faces, null is passed
                    // in place of a UV list.
                    if (faceHelper.IsUnwrapped)
                    {
                        // A loop without a UV is recorded as -1, which marks the whole face below.
                        if (loopHelper.UVID == -1)
                        {
                            uvids.Add(-1);
                        }
                        else
                        {
                            if (!oldUVIDNewUVIDDic.ContainsKey(loopHelper.UVID))
                            {
                                var newUVID = newMesh.CreateUV(loopHelper.UV, -1);
                                // Each new UV is tied to the copy of the vertex it belonged to in
                                // the source.
                                newMesh.UVPool.SetVertexID(newUVID, oldVertIDNewVertIDDic[loopHelper.VertexID]);
                                oldUVIDNewUVIDDic.Add(loopHelper.UVID, newUVID);
                            }
                            uvids.Add(oldUVIDNewUVIDDic[loopHelper.UVID]);
                        }
                    }
                }

                int newFaceID = -1;
                // If any loop lacked a UV, the face is created with an empty UV list. It is then
                // marked as not unwrapped after InheritFace, so this flag is the last one written.
                if (uvids.Contains(-1))
                {
                    uvids.Clear();
                    newFaceID = newMesh.CreateFace(vertIDs, faceHelper.IsUnwrapped ? uvids : null);
                    new EdFaceHelper(newMesh, newFaceID).InheritFace(faceHelper);
                    var newFace = new EdFaceHelper(newMesh, newFaceID);
                    newFace.IsUnwrapped = false;
                }
                else
                {
                    newFaceID = newMesh.CreateFace(vertIDs, faceHelper.IsUnwrapped ? uvids : null);
                    new EdFaceHelper(newMesh, newFaceID).InheritFace(faceHelper);
                }

                //Hole Copy
                foreach (int holdID in new FaceHoleInFaceIter(mesh, faceid))
                {
                    vertIDs.Clear();
                    uvids.Clear();
                    foreach (int loopID in new FaceHoleLoopIter(mesh, holdID))
                    {
                        var loopHelper = new EdLoopHelper(mesh, loopID);
                        if (!oldVertIDNewVertIDDic.ContainsKey(loopHelper.VertexID))
                        {
                            oldVertIDNewVertIDDic.Add(loopHelper.VertexID, newMesh.CreateVertex(loopHelper.VertexPos));
                        }
                        vertIDs.Add(oldVertIDNewVertIDDic[loopHelper.VertexID]);

                        if (faceHelper.IsUnwrapped)
                        {
                            if (loopHelper.UVID == -1)
                            {
                                uvids.Add(-1);
                            }
                            else
                            {
                                if (!oldUVIDNewUVIDDic.ContainsKey(loopHelper.UVID))
                                {
                                    var newUVID = newMesh.CreateUV(loopHelper.UV, -1);
                                    newMesh.UVPool.SetVertexID(newUVID, oldVertIDNewVertIDDic[loopHelper.VertexID]);
                                    oldUVIDNewUVIDDic.Add(loopHelper.UVID, newUVID);
                                }
                                uvids.Add(oldUVIDNewUVIDDic[loopHelper.UVID]);
                            }
                        }
                    }

                    // Both branches make the same call. The only difference is that the UV list is
                    // emptied first when a loop had no UV.
                    if (uvids.Contains(-1))
                    {
                        uvids.Clear();
                        // The hole is attached to the face created just above.
                        newMesh.CreateFaceHole(vertIDs.ToArray(), faceHelper.IsUnwrapped ? uvids.ToArray() : null, -1, newFaceID);
                    }
                    else
                    {
                        newMesh.CreateFaceHole(vertIDs.ToArray(), faceHelper.IsUnwrapped ? uvids.ToArray() : null, -1, newFaceID);
                    }
                }
            }

            // Invalidated only once, after every face and hole has been added.
            newMesh.InvalidateCache();

            {
                newEditableMesh.Build();
                newMesh.BuildBVH();

                // Adds the object under the parent with the given undo label.
                GameObjectDelegate.CreateObject(newGameObject, parentTransform, true, "Duplicate CyneZa Object");
            }

            return newEditableMesh;
        }
    }
}
