/*
 * Answers geometric and topological questions about one face stored in a partial mesh backup. The
 * struct holds only the backup and the face ID, and every result is read fresh from the backup
 * through its Face, Loop, Edge, Vertex and UV getters. Faces are walked with iterator types over
 * their loops, edges, vertices, UVs and holes. Loop and edge helpers turn loop IDs into edge
 * endpoints for the closest-edge searches. The same iterators drive the containment tests, the
 * neighbour-face gathering and the split of a face between two vertices.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public struct EdFaceBackupHelper
    {
        /// <summary>
        /// The backup every query reads from; faceID selects the face inside it.
        /// </summary>
        public EdMeshPartialBackup edMeshBackup;
        public int faceID;

        public EdMeshPartialBackup GetEdMeshBackup() { return edMeshBackup; }
        public int GetID() { return faceID; }

        // ------------------------------------------------------------------ //
        // ---------                 constructor                  ----------- //
        // ------------------------------------------------------------------ //
        public EdFaceBackupHelper( EdMeshPartialBackup inEdMesh, int inFaceID )
        {
            edMeshBackup = inEdMesh;
            faceID = inFaceID;
        }



        // ------------------------------------------------------------------ //
        // public API                                                         //
        // ------------------------------------------------------------------ //
        public bool IsUnwrapped     { get { return this.GetEdMeshBackup().FaceGetUnwrapFlag( GetID() ); } }
        public int EntryLoopID      { get { return this.GetEdMeshBackup().FaceGetEntryLoopID( GetID() ); } }
        public int EntryHoleID      { get { return this.GetEdMeshBackup().FaceGetEntryHoleID( GetID() ); } }

        /// <summary>
        /// Walks every hole of the face and keeps the one yielded last, so the result depends on
        /// the hole iterator's order. It is -1 when the face has no holes.
        /// </summary>
        public int LastHoleID
        {
            get
            {
                int lastHoleID = -1;
                foreach( int iterHoleID in new FaceHoleInFaceBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                    lastHoleID = iterHoleID;
                return lastHoleID;
            }
        }

        public AABB         BoundBox    { get { return this.GetEdMeshBackup().FaceGetBoundBox( GetID() ); } }
        public PlaneEx      Plane       { get { return this.GetEdMeshBackup().FaceGetPlane( GetID() ); } }
        public int          VertexNum   { get { return this.GetEdMeshBackup().FaceGetVertexNum( GetID() ); } }
        public int          MatID       { get { return this.GetEdMeshBackup().FaceGetMatID( GetID() ); } }
        public int          SmoothingGroup  { get { return this.GetEdMeshBackup().FaceGetSmoothingMask( GetID() ); } }


        /// <summary>
        /// Arithmetic mean of the face's vertex positions, e.g. a square
        /// (0,0,0),(2,0,0),(2,2,0),(0,2,0) gives (1,1,0).
        /// </summary>
        public Vector3 AveragePos()
        {
            int iterCount = 0;
            Vector3 totalPos = Vector3.zero;
            foreach( int iterVertexID in new FaceVertexBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
            {
                totalPos += this.GetEdMeshBackup().VertexGetPos( iterVertexID );
                iterCount++;
            }

            // A face with no vertices returns the zero vector instead of dividing by zero.
            if( iterCount <= 0 )
                return Vector3.zero;

            return totalPos / iterCount;
        }

        /// <summary>
        /// Mean of the UVs the face's UV iterator yields. It works like AveragePos and also returns
        /// zero when there are none.
        /// </summary>
        public Vector2 AverageUV()
        {
            int iterCount = 0;
            Vector2 totalUV = Vector2.zero;
            foreach( int iterUVID in new FaceUVBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
            {
                totalUV += this.GetEdMeshBackup().UVGetUV( iterUVID );
                iterCount++;
            }

            if( iterCount <= 0 )
                return Vector2.zero;

            return totalUV / iterCount;
        }

        /// <summary>
        /// Collects the outer loops and then every hole's loops, and tests the one edge each loop
        /// refers to. Edges for which FindClosestPosOnEdge reports no position are skipped.
        /// </summary>
        public bool FindClosestEdge( Vector3 pos, out int outClosestEdgeID, out Vector3 outPosOnEdge )
        {
            outClosestEdgeID = -1;
            outPosOnEdge = Vector3.zero;

            List<int> loopIDs = new List<int>();
            foreach( int iterLoopID in new FaceLoopBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                loopIDs.Add( iterLoopID );

            // get hole loops.
            foreach( int iterHoleID in new FaceHoleInFaceBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                foreach( int iterHoleLoopID in new FaceHoleLoopBackupIter( this.GetEdMeshBackup(), iterHoleID ) )
                    loopIDs.Add( iterHoleLoopID );


            // find the closest edge.
            float closestDist = 3e+10f;
            // The 3e+10 start value is the "nothing found" mark; only a strictly smaller distance
            // replaces the current best.
            foreach( int iterLoop in loopIDs )
            { 
                EdLoopBackupHelper loop = new EdLoopBackupHelper( this.GetEdMeshBackup(), iterLoop );
                EdEdgeBackupHelper edge = new EdEdgeBackupHelper( this.GetEdMeshBackup(), loop.EdgeID );
                Vector3 edgeV0Pos = edge.V0Pos;
                Vector3 edgeV1pos = edge.V1Pos;

                Vector3 posOnEdge;
                bool onP0;
                if( MathUtility.FindClosestPosOnEdge( pos, edgeV0Pos, edgeV1pos, out posOnEdge, out onP0 ) )
                {
                    float posOnEdgeDist = Vector3.Distance( posOnEdge, pos );
                    if( posOnEdgeDist < closestDist )
                    {
                        closestDist = posOnEdgeDist;
                        outClosestEdgeID = edge.GetID();
                        outPosOnEdge = posOnEdge;
                    }
                }
            }

            // False means no edge qualified, and the outputs keep their -1 and zero defaults.
            return closestDist < 3e+10f;
        }


        /// <summary>
        /// The list is read as consecutive point pairs, so it must hold an even number of points;
        /// edge k uses points 2k and 2k+1. For 6 points with the best at i = 4, outClosestIndex is
        /// 2. The method returns 3e+10 when no edge qualifies.
        /// </summary>
        public static float GetClosestEdgeDistance( Vector3 pos, List<Vector3> edges, out int outClosestIndex,
                                                    out Vector3 outPosOnEdge )
        {
            float closestDist = 3e+10f;
            outClosestIndex = -1;
            outPosOnEdge = Vector3.zero;

            for( int i = 0; i < edges.Count; i += 2 )
            {
                Vector3 posOnEdge;
                bool onP0;

                if( MathUtility.FindClosestPosOnEdge( pos, edges[ i ], edges[ i + 1 ], out posOnEdge, out onP0 ) )
                {
                    float posOnEdgeDist = Vector3.Distance( posOnEdge, pos );
                    if( posOnEdgeDist < closestDist )
                    {
                        closestDist = posOnEdgeDist;
                        outPosOnEdge = posOnEdge;
                        outClosestIndex = i / 2;
                    }
                }
            }

            return closestDist;
        }

        /// <summary>
        /// Same edge collection as FindClosestEdge, but the search is delegated to the static
        /// overload and the distance is returned instead of a flag.
        /// </summary>
        public float GetClosestEdgeDistance( Vector3 pos, out int outClosestEdgeID, out Vector3 outPosOnEdge )
        {
            outClosestEdgeID = -1;
            outPosOnEdge = Vector3.zero;

            List<int> loopIDs = new List<int>();
            foreach( int iterLoopID in new FaceLoopBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                loopIDs.Add( iterLoopID );

            // get hole loops.
            foreach( int iterHoleID in new FaceHoleInFaceBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                foreach( int iterHoleLoopID in new FaceHoleLoopBackupIter( this.GetEdMeshBackup(), iterHoleID ) )
                    loopIDs.Add( iterHoleLoopID );


            // Endpoints are added in the same order as loopIDs, so pair index n in this list
            // belongs to loopIDs[n].
            List<Vector3> edgeVertices = new List<Vector3>();
            foreach( int iterLoop in loopIDs )
            {
                EdEdgeBackupHelper edge = new EdEdgeBackupHelper( this.GetEdMeshBackup(),
                                                                  this.GetEdMeshBackup().LoopGetEdgeID( iterLoop ) );

                edgeVertices.Add( edge.V0Pos );
                edgeVertices.Add( edge.V1Pos );
            }

            // find the closest edge.
            int indexInEdges;
            float closestDist = GetClosestEdgeDistance( pos, edgeVertices, out indexInEdges, out outPosOnEdge );

            if( indexInEdges != -1 )
            {
                // Maps the pair index back to its loop to recover the mesh edge ID.
                outClosestEdgeID = this.GetEdMeshBackup().LoopGetEdgeID( loopIDs[ indexInEdges ] );
                return closestDist;
            }

            // No edge qualified: the ID is -1 and the returned distance is the 3e+10 sentinel.
            outClosestEdgeID = -1;
            return closestDist;
        }


        /// <summary>
        /// Projects the point and each edge's endpoints into the face plane's 2D coordinates. It
        /// returns false as soon as the point is more than 1e-05 from any edge's Line2D, and true
        /// only if it passes every edge. A face with no edges returns true.
        /// </summary>
        public bool IsPosInside( Vector3 pos )
        { 
            Vector2 planeCoordPos = this.Plane.ToPlaneCoord( pos );
            foreach( int iterEdgeID in new FaceEdgeBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
            { 
                int v0ID = this.GetEdMeshBackup().EdgeGetV0ID( iterEdgeID );
                int v1ID = this.GetEdMeshBackup().EdgeGetV1ID( iterEdgeID );

                Line2D candidateLine = new Line2D( this.Plane.ToPlaneCoord( this.GetEdMeshBackup().VertexGetPos( v0ID ) ),
                                                   this.Plane.ToPlaneCoord( this.GetEdMeshBackup().VertexGetPos( v1ID ) ) );

                if( candidateLine.CalcDistance( planeCoordPos ) > 1e-05f )
                    return false;
            }
            return true;
        }



        /// <summary>
        /// Matches by position within Comparer's tolerance and only in stored direction: edgeP0
        /// must equal the edge's V0 and edgeP1 its V1. A reversed pair does not match.
        /// </summary>
        public bool ContainsEdge( UnityEngine.Vector3 edgeP0, UnityEngine.Vector3 edgeP1 )
        { 
            foreach( int iterEdgeID in new FaceEdgeBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
            { 
                int edgeP0ID = this.GetEdMeshBackup().EdgeGetV0ID( iterEdgeID );
                int edgeP1ID = this.GetEdMeshBackup().EdgeGetV1ID( iterEdgeID );
                if( Comparer.IsEquivalent( this.GetEdMeshBackup().VertexGetPos( edgeP0ID ), edgeP0 ) &&
                    Comparer.IsEquivalent( this.GetEdMeshBackup().VertexGetPos( edgeP1ID ), edgeP1 ) )
                { 
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Unlike the position overload, vertex IDs match in either order.
        /// </summary>
        public bool ContainsEdge( int vertex0ID, int vertex1ID )
        { 
            foreach( int iterEdgeID in new FaceEdgeBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
            { 
                int edgeP0ID = this.GetEdMeshBackup().EdgeGetV0ID( iterEdgeID );
                int edgeP1ID = this.GetEdMeshBackup().EdgeGetV1ID( iterEdgeID );
                if( ( edgeP0ID == vertex0ID && edgeP1ID == vertex1ID ) ||
                    ( edgeP0ID == vertex1ID && edgeP1ID == vertex0ID ) )
                { 
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Gathers every face touching any of this face's vertices, so sharing a single corner
        /// counts. This face is then removed so only neighbours remain.
        /// </summary>
        public void GatherAllVerticesAdjacentFaceIDs( out HashSet<int> outFaceIDs )
        { 
            outFaceIDs = new HashSet<int>();
            foreach( int iterVertexID in new FaceVertexBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
            { 
                HashSet<int> adjacentFaceIDs;
                new EdVertexBackupHelper( this.GetEdMeshBackup(), iterVertexID ).FindAllFaceIDs( out adjacentFaceIDs );
                outFaceIDs.UnionWith( adjacentFaceIDs );
            }
            outFaceIDs.Remove( GetID() );
        }

        /// <summary>
        /// Only faces sharing an edge are gathered, into a fresh set that excludes this face.
        /// </summary>
        public void GatherAllEdgesAdjacentFaceIDs( out HashSet<int> outFaceIDs )
        { 
            outFaceIDs = new HashSet<int>();
            foreach( int iterEdgeID in new FaceEdgeBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                new EdEdgeBackupHelper( this.GetEdMeshBackup(), iterEdgeID ).JoinAllFaceIDs( ref outFaceIDs );
            outFaceIDs.Remove( GetID() );
        }

        /// <summary>
        /// Adds to the caller's set without clearing it, so results from several faces can be
        /// accumulated. This face is removed only when excludeThis is set, even if it was already
        /// in the set.
        /// </summary>
        public void JoinAllEdgesAdjacentFaceIDs( ref HashSet<int> outFaceIDs, bool excludeThis )
        { 
            foreach( int iterEdgeID in new FaceEdgeBackupIter( this.GetEdMeshBackup(), this.GetID() ) )
                new EdEdgeBackupHelper( this.GetEdMeshBackup(), iterEdgeID ).JoinAllFaceIDs( ref outFaceIDs );

            if( excludeThis )
                outFaceIDs.Remove( GetID() );
        }



        /// <summary>
        /// Walks the face's loops from vertex0 toward vertex1 using the loop iterator and records
        /// the vertex of each visited loop. The edge list gets -1 for the first entry and then the
        /// edge of each later loop. vertex1 and the edge of the loop after the last visited one
        /// close the lists. For visited loops L0, L1 with vertices A, B, the vertices are [A, B,
        /// vertex1] and the edges are [-1, edge(L1), edge(next(L1))]. outUVIDs is null when the
        /// face is not unwrapped.
        /// </summary>
        public void GatherHalfFaceElements( int vertex0ID, int vertex1ID,
                                            out List<int> outVertexIDs, out List<int> outEdgeIDs, out List<int> outUVIDs )
        { 
            bool isUnwrapped = this.IsUnwrapped;
            outVertexIDs = new List<int>();
            outEdgeIDs = new List<int>();
            outUVIDs = isUnwrapped ? new List<int>() : null;

            // Despite its name, this holds the previously visited loop. -1 marks the first
            // iteration, and after the walk it is the last loop visited.
            int firstLoopID = -1;

            foreach( int iterLoopID in new LoopBackupIterFromVertex0ToVertex1OneAhead( this.GetEdMeshBackup(), this.GetID(), vertex0ID, vertex1ID ) )
            {
                outVertexIDs.Add( this.GetEdMeshBackup().LoopGetVertexID( iterLoopID ) );
                outEdgeIDs.Add( ( firstLoopID != -1 ? this.GetEdMeshBackup().LoopGetEdgeID( iterLoopID ) : -1 ) );
                if( isUnwrapped )
                    outUVIDs.Add( this.GetEdMeshBackup().LoopGetUVID( iterLoopID ) );

                firstLoopID = iterLoopID;
            }

            outVertexIDs.Add( vertex1ID );
            if( isUnwrapped )
            { 
                // vertex1's UV comes from the first face loop whose vertex is vertex1, keeping
                // outUVIDs aligned with outVertexIDs.
                foreach( int iterLoopID in new FaceLoopBackupIter( this.edMeshBackup, this.faceID ) )
                { 
                    if( this.edMeshBackup.LoopGetVertexID( iterLoopID ) == vertex1ID )
                    { 
                        outUVIDs.Add( this.GetEdMeshBackup().LoopGetUVID( iterLoopID ) );
                        break;
                    }
                }
            }

            // The closing edge is the edge of the loop after the last one visited.
            outEdgeIDs.Add( this.GetEdMeshBackup().LoopGetEdgeID( this.GetEdMeshBackup().LoopGetLoopNextID( firstLoopID ) ) );
        }


        /// <summary>
        /// One UV ID per face loop, in loop order, so index n lines up with GetLoopList()[n].
        /// </summary>
        public int[] GetUVList()
        { 
            List<int> outUVIDs = new List<int>();
            foreach( int iterLoopID in new FaceLoopBackupIter( this.GetEdMeshBackup(), this.faceID ) )
            { 
                EdLoopBackupHelper loop = new EdLoopBackupHelper( this.GetEdMeshBackup(), iterLoopID );
                outUVIDs.Add( loop.UVID );
            }
            return outUVIDs.ToArray();
        }

        public int[] GetLoopList()
        { 
            List<int> outLoopIDs = new List<int>();
            foreach( int iterLoopID in new FaceLoopBackupIter( this.GetEdMeshBackup(), this.faceID ) )
            { 
                outLoopIDs.Add( iterLoopID );
            }
            return outLoopIDs.ToArray();
        }

        /// <summary>
        /// Returns the first face loop whose edge is edgeID, or -1 if none of the loops the
        /// iterator yields uses it.
        /// </summary>
        public int FindLoopByEdgeID( int edgeID )
        {
            foreach( int iterLoopID in new FaceLoopBackupIter( this.edMeshBackup, this.GetID() ) )
            { 
                EdLoopBackupHelper loop = new EdLoopBackupHelper( this.edMeshBackup, iterLoopID );
                if( loop.EdgeID == edgeID )
                    return iterLoopID;
            }
            return -1;
        }

        /// <summary>
        /// Steps VertexNum / 2 loops forward from the loop of the given edge and returns that
        /// loop's edge. For a quad that is 2 steps, so edge 0 maps to edge 2; for a triangle it is
        /// 1 step, which gives the next edge.
        /// </summary>
        public int FindOppositeEdge( int edgeID )
        { 
            int loopSafety = 0;
            int halfVertexNum = this.VertexNum / 2;

            int firstLoopID = this.FindLoopByEdgeID( edgeID );
            int iterLoopID = firstLoopID;
            do
            { 
                // loopSafety caps the walk at halfVertexNum advances, and the while condition also
                // stops it if the loop ring wraps back to the start.
                if( loopSafety++ >= halfVertexNum )
                    break;

                iterLoopID = this.edMeshBackup.LoopGetLoopNextID( iterLoopID );
            } while( iterLoopID != firstLoopID );

            return this.edMeshBackup.LoopGetEdgeID( iterLoopID );
        }

        /// <summary>
        /// Delegates to the EdFace the backup returns for this ID.
        /// </summary>
        public override string ToString()
        {
            EdFace face = this.GetEdMeshBackup().GetFace( this.GetID() );
            return face.ToString();
        }
    }
}
