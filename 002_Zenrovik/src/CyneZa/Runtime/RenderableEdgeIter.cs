/*
 * Edge iterator that steps past edges lacking the given renderable flag and stops once the ID
 * reaches the pool's last array index.
 */
namespace Zenrovik.CyneZa.Runtime
{
	public class RenderableEdgeIter : ElemIter
	{
		private EEdRenderableFlag filterFlag;
		private EdEdgePool edgePool;

		public RenderableEdgeIter(EdMesh inMesh, EEdRenderableFlag inFilterFlag)
			: base(inMesh.EdgePool)
		{
			edgePool = inMesh.EdgePool;
			filterFlag = inFilterFlag;
		}

		public override bool MoveNext()
		{
			base.MoveNext();
			while (currentID < memPool.GetArrayLastIndex() && !edgePool.CheckRenderableFlag(currentID, filterFlag))
			{
				StepToNextID();
			}
			return currentID < memPool.GetArrayLastIndex();
		}
	}
}
