/*
 * Read-only view of one UV element in a partial mesh backup, identified by its index. Each query
 * walks topology stored in the backup: the disk cycle of edges around the UV's vertex, then each
 * edge's radial cycle of loops. It keeps loops whose UV index matches this one, and in most
 * queries only those whose face is unwrapped. The struct holds only the backup and the index, so
 * every query reads whatever the backup currently contains.
 */
using Zenrovik.CyneZa.Runtime;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public partial struct EdUVBackupHelper
    {
        /// <summary>
        /// Backup that every lookup goes through; set once by the constructor.
        /// </summary>
        readonly EdMeshPartialBackup edMeshBackup;
        /// <summary>
        /// Index of this UV in the backup's UV storage, passed to every accessor.
        /// </summary>
        readonly int uvID;
        public EdMeshPartialBackup GetEdMeshBackup() { return edMeshBackup; }
        public int GetID() { return uvID; }

        public EdUVBackupHelper(EdMeshPartialBackup inEdMesh, int inUVID)
        {
            edMeshBackup = inEdMesh;
            uvID = inUVID;
        }

        public EdUV GetUV()
        {
            return GetEdMeshBackup().GetUV(GetID());
        }

        public UnityEngine.Vector2 UV
        {
            get { return GetEdMeshBackup().UVGetUV(GetID()); }
        }

        public int VertexID
        {
            get { return GetEdMeshBackup().UVGetVertexID(GetID()); }
        }

        /// <summary>
        /// Returns true as soon as any loop around this UV's vertex uses this UV on an unwrapped
        /// face whose material index equals CurrentMaterialIndex, and false otherwise.
        /// </summary>
        public bool IsMatID(int CurrentMaterialIndex)
        {
            EdUV uv = GetUV();
            foreach (int edge in new DiskEdgeBackupIter(GetEdMeshBackup(), uv.vertex))
            {
                foreach (int loopID in new RadialLoopBackupIter(GetEdMeshBackup(), edge))
                {
                    EdLoopBackupHelper loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                    if (loop.UVID == GetID())
                    {
                        EdFaceBackupHelper face = new EdFaceBackupHelper(GetEdMeshBackup(), loop.FaceID);
                        if (face.IsUnwrapped == true)
                        {
                            if (face.MatID == CurrentMaterialIndex)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        public override string ToString()
        {
            EdUV uv = GetEdMeshBackup().GetUV(GetID());
            return uv.ToString();
        }

        /// <summary>
        /// Counts loops that use this UV on unwrapped faces by walking the disk and radial cycles
        /// by hand instead of with the iterators. The walk stops on an index of -1, on returning to
        /// the starting edge, on an edge that does not touch the vertex, or after 1000 edges, so a
        /// broken disk cycle cannot spin forever.
        /// </summary>
        public int CountLoops()
        {
            int loopCount = 0;
            int vertIndex = GetUV().vertex;
            int startDiskEdgeIndex = edMeshBackup.VertexGetEdgeID(vertIndex);
            int diskEdgeIndex = startDiskEdgeIndex; 
            int maxIteration = 1000;
            for(int n = 0; n < maxIteration; n++)
            {
                if(diskEdgeIndex == -1)
                    break;

                int loopIndex = edMeshBackup.EdgeGetLoopID(diskEdgeIndex);
                int startRadialLoopIndex = loopIndex;
                int radialLoopIndex = startRadialLoopIndex;
                // Radial cycle of the current edge: follow radial next until the first loop comes
                // around again; -1 means the edge has no loop.
                do
                {
                    if(radialLoopIndex == -1)
                        break;

                    EdLoopBackupHelper loop = new EdLoopBackupHelper(GetEdMeshBackup(), radialLoopIndex);
                    EdFaceBackupHelper face = new EdFaceBackupHelper(GetEdMeshBackup(), loop.FaceID);
                    if(loop.UVID == GetID() && face.IsUnwrapped == true) 
                        loopCount++;
                   
                    radialLoopIndex = edMeshBackup.LoopGetRadialNextID(radialLoopIndex);
                } while (radialLoopIndex != startRadialLoopIndex);
                // An edge sits in two disk cycles, one per endpoint, so the next edge is read from
                // whichever end equals this vertex.
                if (edMeshBackup.EdgeGetV0ID(diskEdgeIndex) == vertIndex)
                    diskEdgeIndex = edMeshBackup.EdgeGetV0DLNextEdgeID(diskEdgeIndex);
                else if (edMeshBackup.EdgeGetV1ID(diskEdgeIndex) == vertIndex)
                    diskEdgeIndex = edMeshBackup.EdgeGetV1DLNextEdgeID(diskEdgeIndex);
                else
                { 
                    int v0ID = edMeshBackup.EdgeGetV0ID(diskEdgeIndex); 
                    int v1ID = edMeshBackup.EdgeGetV1ID(diskEdgeIndex); 
                    if(v0ID != vertIndex && v1ID != vertIndex)
                        break;    
                }
                
                if (diskEdgeIndex == startDiskEdgeIndex)
                    break;
            }
            return loopCount;
        }

        /// <summary>
        /// Same result as AddAllLoopIDs, but into a newly created set.
        /// </summary>
        public void FindAllLoopIDs(out HashSet<int> outloopIDs)
        {
            outloopIDs = new HashSet<int>();
            AddAllLoopIDs(ref outloopIDs);
        }

        /// <summary>
        /// Adds each loop around this UV's vertex that uses this UV on an unwrapped face; the set
        /// ignores IDs already present, so calling it for several UVs builds one union.
        /// </summary>
        public void AddAllLoopIDs(ref HashSet<int> loopIDs)
        {
            EdUV uv = GetUV();
            foreach (int edge in new DiskEdgeBackupIter(GetEdMeshBackup(), uv.vertex))
            {
                foreach (int loopID in new RadialLoopBackupIter(GetEdMeshBackup(), edge))
                {
                    EdLoopBackupHelper loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                    EdFaceBackupHelper face = new EdFaceBackupHelper(GetEdMeshBackup(), loop.FaceID);
                    if (loop.UVID == GetID() && face.IsUnwrapped == true)
                    {
                        loopIDs.Add(loopID);
                    }
                }
            }
        }

        /// <summary>
        /// Like AddAllLoopIDs, but matches loops whose GetPrevLoopUVID equals this UV instead of
        /// their own UV.
        /// </summary>
        public void AddAllPrevUVLoopIDs(ref HashSet<int> loopIDs)
        {
            EdUV uv = GetUV();
            foreach (int edge in new DiskEdgeBackupIter(GetEdMeshBackup(), uv.vertex))
            {
                foreach (int loopID in new RadialLoopBackupIter(GetEdMeshBackup(), edge))
                {
                    EdLoopBackupHelper loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                    EdFaceBackupHelper face = new EdFaceBackupHelper(GetEdMeshBackup(), loop.FaceID);
                    if (loop.GetPrevLoopUVID() == GetID()  && face.IsUnwrapped == true)
                    {
                        loopIDs.Add(loopID);
                    }
                }
            }
        }

        /// <summary>
        /// Adds loops that use this UV either directly or through GetPrevLoopUVID; unlike the other
        /// gatherers it does not check whether the face is unwrapped.
        /// </summary>
        public void AddAllAdjacentUVIDs(ref HashSet<int> loopIDs)
        {
            EdUV uv = GetUV();
            foreach (int edge in new DiskEdgeBackupIter(GetEdMeshBackup(), uv.vertex))
			{
                foreach (int loopID in new RadialLoopBackupIter(GetEdMeshBackup(), edge))
				{
                    EdLoopBackupHelper loop = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
                    if (loop.UVID == GetID())
                    {
                        loopIDs.Add(loopID);
                    }
                    else if (loop.GetPrevLoopUVID() == GetID())
                    {
                        loopIDs.Add(loopID);
                    }
                }
            }
        }
    }
}
