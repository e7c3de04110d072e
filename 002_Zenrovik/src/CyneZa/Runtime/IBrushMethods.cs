/*
 * Brush contract: fetch brush data, begin and end a stroke, start modifying a vertex, and refresh
 * an int-to-float vertex map.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IBrushMethods
    {
        BrushData GetBrushData();

        void StartModify(int vertexID);       
        
        void RefreshBrushVertices(System.Collections.Generic.Dictionary<int, float> newVertices);

        void BrushStart();

        void BrushEnd();
    }
}
