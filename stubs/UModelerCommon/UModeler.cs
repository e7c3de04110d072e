/*
 * Stands in for the classic modeller library's modeller component: the polygons it holds (each
 * with its corners' positions and UVs, its material index and smoothing groups), its materials
 * and its mirror plane (a zero normal for none).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace zenrovik.UModeler
{
    public class UModeler : MonoBehaviour
    {
        public List<Polygon> polygons = new List<Polygon>();
        public Material[] materials = new Material[0];
        public MirrorMigrationData mirror = new MirrorMigrationData();
    }

    [Serializable]
    public class Polygon
    {
        public Vector3[] positions = new Vector3[0];
        public Vector2[] uvs = new Vector2[0];
        public int materialID;
        public int smoothingGroups;
    }
}
