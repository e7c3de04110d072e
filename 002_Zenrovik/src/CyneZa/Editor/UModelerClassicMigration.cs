/*
 * What the editor does to bring a classic modeller object into a modeller: the classic library's
 * migrator gives the object's mesh as migration data (read through UModelerClassicAccessor as
 * JSON), which is built into a new EdMesh - the vertices, the UVs bound to their vertices, one
 * face for each classic face with its holes, material, smoothing groups and unwrap flag - and put
 * in place of the modeller's mesh by a ReplaceEdMeshCommand. The classic materials join the
 * modeller's material slots, and a classic mirror plane becomes a mirror modifier; mesh and
 * modifier come in one transaction, so the migration is one step of undo. Returns
 * false, changing nothing, when the object is not a classic one or the classic library is
 * missing.
 */
using System.Linq;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.Runtime.Commands;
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
            var materialSlots = modeler.SourceMesh.JoinMaterial((data.materials ?? new Material[0]).ToList());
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
                edMesh.FacePool.SetMatID(faceID, materialSlots.TryGetValue(face.faceMaterialIDs, out int slot) ? slot : face.faceMaterialIDs);
                edMesh.FacePool.SetSmoothingGroup(faceID, face.faceSmoothingGroupIDs);
                edMesh.FacePool.SetUnwrapFlag(faceID, face.faceUnwrappeds);
            }

            var transaction = UMXCommandService.BeginTransaction("Migrate");
            UMXCommandService.Execute(new ReplaceEdMeshCommand(edMesh) { ModelerMesh = modeler });
            var normal = data.mirrorData != null ? data.mirrorData.normal.normalized : Vector3.zero;
            if (normal != Vector3.zero)
            {
                // The modeller's mirror plane is the Y plane (flipped) or one that the angle turns about Y from X.
                var insert = new InsertModifierCommand { ModifierType = typeof(MirrorModifier), ModifierName = "Mirror", ModelerMesh = modeler };
                UMXCommandService.Execute(insert);
                var mirror = (MirrorModifier)insert.Modifier;
                bool isY = Mathf.Abs(normal.y) >= Mathf.Max(Mathf.Abs(normal.x), Mathf.Abs(normal.z));
                mirror.MirrorAxis = isY ? MirrorAxis.Y : MirrorAxis.X;
                mirror.Flip = isY && normal.y < 0f;
                mirror.Angle = isY ? 0 : ((int)System.Math.Round(System.Math.Atan2(-normal.z, normal.x) * 180 / System.Math.PI) + 360) % 360;
                mirror.Distance = mirror.Flip ? -data.mirrorData.distance : data.mirrorData.distance;
            }
            transaction.Commit();
            return true;
        }
    }
}
