/*
 * Walks a face's loops like FaceElemIter but yields each loop's UV id in the chosen channel,
 * defaulting to channel 0.
 */
namespace Zenrovik.CyneZa.Runtime
{
	public class FaceUVIter:FaceElemIter
	{
		protected readonly int UVChannel = -1;

		public FaceUVIter(EdMesh inEdMesh, int inFaceID, int uvChannel = 0, bool inReverseIter = false)
			:base(inEdMesh, inFaceID, inReverseIter)
		{
			UVChannel = uvChannel;
		}

		protected override int GetCurrentElem()
		{
			return edMesh.LoopPool.GetMultiUVChannelUVID(currentLoopID, UVChannel);
		}
	}
}
