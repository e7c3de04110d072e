/*
 * Deletes the color entry of each listed face from its extra pool. It then marks the face, and
 * every loop found by walking that face, in the mesh cache so that all face data and the loop
 * colors are rebuilt.
 */
using System;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    [Serializable]
    public class RemoveFaceColorCommand : FaceColorCommand
    {
        [SerializeField] public Color32 Color;
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var pool = GetPool();
            var cache = GetEdMesh().MeshCache;
            for (int i = 0; i < FaceIDs.Length; i++)
            {
                int id = pool.GetExtraID(FaceIDs[i]);
                if (id != -1)
                {
                    pool.KillExtraID(id);
                }

                // Hints are marked even for faces that had no entry to delete.
                cache.MarkHintFace(FaceIDs[i], EdFaceHint.All);

                foreach (var loopID in new FaceLoopIter(GetEdMesh(), FaceIDs[i]))
                    cache.MarkHintLoop(loopID, EdLoopHint.Colors);
            }
        }
    }
}
