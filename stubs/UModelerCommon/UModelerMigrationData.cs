/*
 * Stands in for the classic modeller library's migration data: the shapes that its migrator
 * returns, field for field as the new modeller reads them from JSON.
 */
using System;
using UnityEngine;

namespace zenrovik.UModeler
{
    [Serializable]
    public class MirrorMigrationData
    {
        public Vector3 normal;
        public float distance;
    }

    [Serializable]
    public class LoopMigration
    {
        public int[] vertexIndices;
        public int[] UVIndices;
    }

    [Serializable]
    public class UModelerFaceMigrationData
    {
        public LoopMigration triangulationDatas;
        public LoopMigration outLoop;
        public LoopMigration[] innerLoops;
        public int faceMaterialIDs;
        public bool faceOpen;
        public bool faceUnwrappeds;
        public int faceSmoothingGroupIDs;
    }

    [Serializable]
    public class UModelerMigrationData
    {
        public Vector3[] VertexPositions;
        public Vector2[] UVcoords;
        public int[] UVVertexIDs;
        public UModelerFaceMigrationData[] faceDatas;
        public Material[] materials;
        public MirrorMigrationData mirrorData;
        public string assetPath;
    }
}
