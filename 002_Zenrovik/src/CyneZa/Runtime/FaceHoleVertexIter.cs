/*
 * Walks a face hole's loops and yields, for each one, the vertex ID that its current loop refers
 * to.
 */
namespace Zenrovik.CyneZa.Runtime
{
	public class FaceHoleVertexIter : FaceHoleElemIter
	{
		public FaceHoleVertexIter( EdMesh inEdMesh, int inFaceHoleID ) : base( inEdMesh, inFaceHoleID )
		{
		}

		protected override int GetCurrentElem()
		{
			return edMesh.LoopPool.GetVertexID( currentLoopID );
		}
	}
}
