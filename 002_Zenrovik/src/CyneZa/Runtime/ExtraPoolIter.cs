/*
 * Enumerates the elements of the mesh's extra pool of type T by passing GetExtraPool<T>(false) to
 * ElemIter.
 */
namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// 모든 ExtraPool iterator
    /// </summary>
    public class ExtraPoolIter<T>: ElemIter
        where T: EdExtraPool
    {
        public ExtraPoolIter(EdMesh inMesh)
            : base(inMesh.GetExtraPool<T>(false))
        { }
    }

}
