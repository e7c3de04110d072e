/*
 * Iterates the loop elements of an editable mesh by handing the mesh's LoopPool to the base
 * ElemIter.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    #region Element Iterator

    public class LoopIter : ElemIter
    {
        public LoopIter(EdMesh inMesh) : base(inMesh.LoopPool) 
        {
        }
    }
    #endregion Element Iterator
}
