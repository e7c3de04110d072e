/*
 * Walks the loops of one face in an EdMeshPartialBackup from a start vertex toward an end vertex,
 * acting as both the enumerable and its own enumerator. The first MoveNext scans the face's loops
 * for the one on the start vertex. Each later call steps to the next loop and stops once that loop
 * sits on the end vertex, so foreach never yields the end vertex's loop. Because GetEnumerator
 * returns this, one instance supports only a single traversal at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;
using Vector2 = UnityEngine.Vector2;
using Vector4 = UnityEngine.Vector4;
using Plane = UnityEngine.Plane;
using Zenrovik.CyneZa.Runtime;
using Random = UnityEngine.Random;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    public class LoopBackupIterFromVertex0ToVertex1OneAhead : IEnumerable<int>, IEnumerator<int> 
    {
        readonly EdMeshPartialBackup edMesh;
        readonly int         faceID            = -1;
        readonly int         startVertexID     = -1;
        readonly int         endVertexID       = -1;
        int                  currentLoopID     = -1;
        
        public LoopBackupIterFromVertex0ToVertex1OneAhead( EdMeshPartialBackup inEdMesh, int inFaceID, int inVertexID0, int inVertexID1 )
        {
            edMesh            = inEdMesh;
            faceID            = inFaceID;
            startVertexID     = inVertexID0;
            endVertexID       = inVertexID1;
        }

        protected int GetCurrentElem() { return currentLoopID; }
        #region IEnumerator
        public bool MoveNext()
        {
            // -1 marks a traversal that has not started; if no loop of the face uses the start
            // vertex, the sequence is empty.
            if( currentLoopID == -1 ) // first
            {
                var iter = new FaceLoopBackupIter( edMesh, faceID, false );
                foreach( var loopID in iter )
                {
                    if( edMesh.LoopGetVertexID( loopID ) == startVertexID )
                    {
                        currentLoopID = loopID;
                        break;
                    }
                }
                return currentLoopID != -1;
            }

            // Example: for loops on vertices 5, 7, 9 and 11, with start 7 and end 11, foreach
            // yields the loops on 7 and 9.
            currentLoopID = edMesh.LoopGetLoopNextID( currentLoopID );

            // Vertex1 to Vertex0 key 까지 루프를 진행시키기 때문에 마지막 GetCurrent 는 Vertex1 에 속한 Loop 이다.
            return edMesh.LoopGetVertexID( currentLoopID ) != endVertexID;
        }

        public void Reset( )
        {
            currentLoopID = -1;
        }
        #endregion IEnumerator

        #region IEnumerable
	    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator( )        {            return this;        }
        public IEnumerator<int> GetEnumerator( ) { return this; }
		#endregion IEnumerable

		#region IDisposable
		/// <summary>
		/// Disposing resets to -1, so a finished foreach leaves the instance ready for another
		/// pass.
		/// </summary>
		void IDisposable.Dispose( ) { Reset( ); }
        public int Current => GetCurrentElem( );
        object System.Collections.IEnumerator.Current => GetCurrentElem( );
        #endregion IDisposable
    }
}
