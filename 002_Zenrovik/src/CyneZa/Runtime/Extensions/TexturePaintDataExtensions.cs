/*
 * Null-tolerant extensions that set or clear the modeler a TexturePaintData refers to; a null
 * paintData is ignored.
 */
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.CyneZa.Runtime.Extensions
{
    internal static class TexturePaintDataExtensions
    {
        public static void SetModeler(this TexturePaintData paintData, CyneZaEditableMesh modelerMesh)
        {
            if (paintData != null)
            {
                paintData.Modeler = modelerMesh;
            }
        }

        public static void ResetModeler(this TexturePaintData paintData)
        {
            if (paintData != null)
            {
                paintData.Modeler = null;
            }
        }
    }
}
