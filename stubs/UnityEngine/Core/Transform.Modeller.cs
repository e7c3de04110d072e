/* The rest of the stand-in for Unity's Transform that the modeller uses: points between local and world space. */
namespace UnityEngine
{
    public partial class Transform
    {
        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);

        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
    }
}
