/*
 * Iterates the elements of a mesh's UV pool through ElemIter.
 */
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVIter : ElemIter
    {
        public UVIter(EdMesh inMesh) : base(inMesh.UVPool)
        {
        }
    }
}
