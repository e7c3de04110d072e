/*
 * What the editor does to bring a classic modeller object into a modeller: the classic library's
 * migrator gives the object's mesh as migration data (read through UModelerClassicAccessor as
 * JSON), which is built into a new EdMesh - the vertices, the UVs bound to their vertices, one
 * face for each classic face with its holes, material ID and unwrap flag - and put in place of
 * the modeller's mesh by a ReplaceEdMeshCommand, so the migration is one step of undo. Returns
 * false, changing nothing, when the object is not a classic one or the classic library is
 * missing.
 */
using System.Linq;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.UModelerClassic;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor
{
    public static class UModelerClassicMigration
    {
        public static bool Migrate(object umodelerClassicObject, CyneZaEditableMesh modeler)
        {
            string json = UModelerClassicAccessor.GetMinorgrationDataJSON(umodelerClassicObject);
            if (string.IsNullOrEmpty(json))
                return false;

            var data = JsonUtility.FromJson<UModelerMigrationData>(json);
            var edMesh = ScriptableObject.CreateInstance<EdMesh>();
            int[] vertexIDs = data.VertexPositions.Select(edMesh.CreateVertex).ToArray();
            int[] uvIDs = new int[data.UVcoords.Length];
            for (int i = 0; i < uvIDs.Length; i++)
            {
                uvIDs[i] = edMesh.CreateUV(data.UVcoords[i]);
                edMesh.UVPool.SetVertexID(uvIDs[i], vertexIDs[data.UVVertexIDs[i]]);
            }

            foreach (var face in data.faceDatas)
            {
                int faceID = edMesh.CreateFace(face.outLoop.vertexIndices.Select(i => vertexIDs[i]).ToArray(), face.outLoop.UVIndices.Select(i => uvIDs[i]).ToArray());
                foreach (var hole in face.innerLoops)
                {
                    edMesh.CreateFaceHole(hole.vertexIndices.Select(i => vertexIDs[i]).ToArray(), hole.UVIndices.Select(i => uvIDs[i]).ToArray(), -1, faceID);
                }
                edMesh.FacePool.SetMatID(faceID, face.faceMaterialIDs);
                edMesh.FacePool.SetUnwrapFlag(faceID, face.faceUnwrappeds);
            }

            UMXCommandService.Execute(new ReplaceEdMeshCommand(edMesh) { ModelerMesh = modeler });
            return true;
        }
    }
}
