/*
 * Walks the vertex pool and skips vertices whose renderable flags fail CheckRenderableFlag against
 * filterFlag. MoveNext returns true only while currentID is below the pool's last array index.
 */
namespace Zenrovik.CyneZa.Runtime
{
	public class RenderableVertexIter : ElemIter
	{
		private EEdRenderableFlag filterFlag;
		private EdVertexPool      vertexPool;

		public RenderableVertexIter( EdMesh inMesh, EEdRenderableFlag inFilterFlag ) : base( inMesh.VertexPool )
		{
			vertexPool = inMesh.VertexPool;
			filterFlag = inFilterFlag;
		}

		public override bool MoveNext()
		{
			base.MoveNext();
			// Advances past IDs that fail the filter, stopping at the last array index so the loop
			// cannot run past the pool.
			while ( currentID < memPool.GetArrayLastIndex() && !vertexPool.CheckRenderableFlag(currentID , filterFlag) )
			{
				StepToNextID();
			}

			return currentID < memPool.GetArrayLastIndex();
		}
	}
}
