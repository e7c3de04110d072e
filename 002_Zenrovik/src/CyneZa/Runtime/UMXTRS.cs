/*
 * Serializable pose snapshot holding position, rotation and scale. It is read from and written to
 * a Transform in world or local space, or read from a matrix. It also builds the local-to-world
 * TRS matrix and its inverse.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public struct UMXTRS
    {
        [SerializeField] public Vector3 position;
        [SerializeField] public Quaternion rotation;
        [SerializeField] public Vector3 scale;

        public void GetTransformData(Transform inTransform)
        {
            position = inTransform.position;
            rotation = inTransform.rotation;
            // World capture uses lossyScale, which SetTransformData turns back into a local scale.
            scale = inTransform.lossyScale;
        }

        public void GetTransformData(Matrix4x4 inMatrix)
        {
            // Translation comes from the matrix's last column, m03, m13 and m23.
            position.x = inMatrix.m03;
            position.y = inMatrix.m13;
            position.z = inMatrix.m23;
            rotation = inMatrix.rotation;
            scale = inMatrix.lossyScale;
        }

        public void GetTransformLocalData(Transform inTransform)
        {
            position = inTransform.localPosition;
            rotation = inTransform.localRotation;
            scale = inTransform.localScale;
        }

        public void SetTransformData(Transform outTransform)
        {
            outTransform.position = position;
            outTransform.rotation = rotation;
            if (outTransform.parent != null)
            {
                // Turns the stored world scale into local scale by dividing each axis by the
                // parent's lossy scale. For example, stored (2,2,2) under a parent of (4,1,1)
                // gives local (0.5,2,2). Each parent axis must be nonzero for a finite result.
                outTransform.localScale = new Vector3(scale.x / outTransform.parent.lossyScale.x, scale.y / outTransform.parent.lossyScale.y, scale.z / outTransform.parent.lossyScale.z);
            }
            else
            {
                outTransform.localScale = scale;
            }
        }

        public void SetTransformLocalData(Transform outTransform)
        {
            // Pairs with GetTransformLocalData and writes the local values back unchanged, with no
            // scale conversion.
            outTransform.localPosition = position;
            outTransform.localRotation = rotation;
            outTransform.localScale = scale;
        }

        public UMXTRS(Transform inTransform)
        {
            position = inTransform.position;
            rotation = inTransform.rotation;
            scale = inTransform.lossyScale;
        }

        public UMXTRS(Vector3 position, Quaternion rotation, Vector3 scale)
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;
        }

        static Quaternion QuaternionInValid = new Quaternion(0, 0, 0, 0);

        public bool IsValid()
        {
            return rotation != QuaternionInValid;
        }

        public Matrix4x4 GetLocalToWorldMatrix()
        {
            return Matrix4x4.TRS(position, rotation, scale);
        }

        public Matrix4x4 GetWorldToLocalMatrix()
        {
            // The fallback inverts an identity TRS, so it yields the identity matrix.
            return IsValid() ? Matrix4x4.TRS(position, rotation, scale).inverse : Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one).inverse;
        }

    }
}
