/*
 * Vertex record made of one edge index plus render flags; ApplyOffset shifts the edge index past
 * removed edges and leaves -1 untouched.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
	public struct EdVertex
	{
		public int edge;
		public EEdRenderableFlag renderableFlags;

		public override string ToString()
		{
			return $"v {edge}";
		}

		public void ApplyOffset( EdElemDeadOffsetBuffers offsetBuffers )
		{
			if( edge != -1 )
				edge -= offsetBuffers.eBuffer[ edge ];
		}
	}
}
