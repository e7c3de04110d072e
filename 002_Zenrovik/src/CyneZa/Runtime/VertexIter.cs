namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Vertex Iterator for EdMesh.
    /// CAUTION: Please don't modify 'edMesh' while using Iterator.
    /// </summary>
    public class VertexIter : ElemIter
    {
        public VertexIter(EdMesh inMesh) : base(inMesh.VertexPool)
        {
        }
    }
}
