/*
 * Holds a triangle index array; Clone copies the array, so the copy can change without touching
 * the source.
 */
namespace Zenrovik.CyneZa.Runtime
{
	public class TriangleIndices
	{
		public int[] indices;

		public TriangleIndices Clone()
		{
			TriangleIndices triangleIndices = new TriangleIndices();
			triangleIndices.indices = new int[indices.Length];
			System.Array.Copy(indices, triangleIndices.indices, indices.Length);
			return triangleIndices;
		}
	}
}
