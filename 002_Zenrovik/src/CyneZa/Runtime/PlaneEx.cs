/*
 * Represents a plane as a normal and a distance, where dot(normal, p) + distance = 0 for every
 * point p on it, and attaches a 2D frame to it. CalcAxisMatrix derives right and forward vectors
 * from the normal and stores them with the normal as rows of a matrix. ToPlaneCoord and
 * FromPlaneCoord use that matrix to convert between world vectors and plane coordinates. Only
 * normal and distance are serialized; the frame is rebuilt by the constructors, by SetPlaneEx or
 * by CheckValid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public struct PlaneEx
    {
        [SerializeField]
        private Vector3 normal;     // Normal of the plane.
        [SerializeField]
        private float distance;     // Distance from the origin to the plane along its normal.
        /// <summary>
        /// Maps world vectors to plane coordinates (m), with inv_m as its transpose; neither is
        /// serialized, and CalcAxisMatrix rebuilds them.
        /// </summary>
        [System.NonSerialized]
        private Matrix4x4Ex axisMatrix;
        [System.NonSerialized]
        private Vector3 forward;
        [System.NonSerialized]
        private Vector3 right;


        /// <summary>
        /// Its backing field is not serialized, so this is false on a deserialized or default value
        /// until CheckValid runs.
        /// </summary>
        public bool IsValid { get; private set; }

        public override string ToString()
        {
            return string.Format("normal: {0} distance : {1} ", normal, distance);
        }

        /// <summary>
        /// The normal is the normalised cross product of the two edge directions leaving b, and the
        /// plane passes through b. Example: a (1,0,0), b at the origin and c (0,0,1) give normal
        /// (0,1,0) and distance 0. Collinear points give a zero normal and an identity frame.
        /// </summary>
        public PlaneEx(Vector3 a, Vector3 b, Vector3 c)
        {
            this.normal = Vector3.Cross(Vector3.Normalize(c - b), Vector3.Normalize(a - b));
            this.normal.Normalize();
            this.distance = -Vector3.Dot(this.normal, b);
            this.axisMatrix = new Matrix4x4Ex();
            this.forward = Vector3.up;
            this.right = Vector3.right;

            IsValid = true;
            CalcAxisMatrix();
        }

        public PlaneEx(Vector3 inNormal, Vector3 inPoint)
        {
            // inNormal is stored as given, without normalising; distance is chosen so that inPoint
            // lies on the plane.
            normal = inNormal;
            distance = -Vector3.Dot(normal, inPoint);
            this.axisMatrix = new Matrix4x4Ex();
            this.forward = Vector3.up;
            this.right = Vector3.right;

            IsValid = true;
            CalcAxisMatrix();
        }

        public PlaneEx(Vector3 inNormal, float d)
        {
            normal = inNormal;
            distance = d;
            this.axisMatrix = new Matrix4x4Ex();
            this.forward = Vector3.up;
            this.right = Vector3.right;

            IsValid = true;
            CalcAxisMatrix();
        }

        public static bool operator ==(PlaneEx a, PlaneEx b)
        {
            // Equality uses IsEquivalent's tolerances, not exact comparison.
            return a.IsEquivalent(b);
        }

        public static bool operator !=(PlaneEx a, PlaneEx b)
        {
            return !a.IsEquivalent(b);
        }


        public void SetPlaneEx(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal;
            distance = -Vector3.Dot(normal, inPoint);
            this.axisMatrix = new Matrix4x4Ex();
            this.forward = Vector3.up;
            this.right = Vector3.right;

            IsValid = true;
            CalcAxisMatrix();
        }

        public Vector3 Normal
        {
            get
            {
                return this.normal;
            }
            set
            {
                // Changes only the stored normal; the frame, Right and Forward are not rebuilt.
                this.normal = value;
            }
        }

        public Vector3 Forward
        {
            get
            {
                return this.forward;
            }
        }

        public Vector3 Right
        {
            get
            {
                return this.right;
            }
        }

        public float Distance
        {
            get
            {
                return distance;
            }
            set
            {
                this.distance = value;
            }
        }

        public bool Rayhit(Ray ray, out float t)
        {
            // Solves dot(normal, origin + t·direction) + distance = 0 for t; a ray parallel to the
            // plane returns false, and t can be negative. Example: normal (0,1,0), distance -2 and
            // an upward ray from the origin give t = 2.
            float useless = Vector3.Dot(normal, ray.direction);
            if (useless == 0.0f)
            {
                t = 0.0f;
                return false;
            }
            t = -(Vector3.Dot(normal, ray.origin) + distance) / useless;
            return true;
        }

        public float CalcDistanceToPoint(Vector3 pt)
        {
            // Signed, positive on the side the normal points to; it is a true distance only for a
            // unit normal.
            return Vector3.Dot(normal, pt) + distance;
        }

        // Get Coord From Plane
        public Vector2 ToPlaneCoord(Vector3 pos)
        {
            Vector3 uvw = ToPlaneCoord3D(pos);
            return new Vector2(uvw.x, uvw.y);
        }

        public Vector3 ToPlaneCoord3D(Vector3 pos)
        {
            Matrix4x4Ex axisMat = GetAxisMatrix();
            // MultiplyVector ignores translation, so x and y are the components along right and
            // forward, and z is the component along the normal.
            return axisMat.m.MultiplyVector(pos);
        }

        public Vector3 FromPlaneCoord(Vector2 pos)
        {
            Matrix4x4Ex axisMat = GetAxisMatrix();
            // Setting z to -distance gives the point a component of -distance along the normal,
            // which puts it on the plane for a unit normal; the ray step then moves it by any
            // offset that remains along the normal.
            Vector3 projected = axisMat.inv_m.MultiplyVector(new Vector3(pos.x, pos.y, -distance));
            var ray = new Ray(projected, normal);
            float dist;
            if (Rayhit(ray, out dist))
            {
                projected += normal * dist;
            }
            return projected;
        }

        public Vector3 ClosestOnPlane(Vector3 pos)
        {
            return pos - normal * CalcDistanceToPoint(pos);
        }

        public bool IsEquivalent(PlaneEx plane)
        {
            return Comparer.IsEquivalent(this.distance, plane.distance, 0.002f) && Comparer.IsEquivalentVector(this.normal, plane.normal);
        }

        public bool IsReverseEquivalent(PlaneEx plane)
        {
            // Matches the same plane facing the other way, with both distance and normal negated
            // and a distance tolerance of 0.001.
            return Comparer.IsEquivalent(-this.distance, plane.distance, 0.001f) && Comparer.IsEquivalentVector(-this.normal, plane.normal);
        }

        private Matrix4x4Ex GetAxisMatrix()
        {
            return this.axisMatrix;
        }

        public void CheckValid()
        {
            // Rebuilds the frame once, for example after deserialization.
            if (IsValid == false)
            {
                IsValid = true;
                CalcAxisMatrix();
            }
        }

        private void CalcAxisMatrix()
        {
            // A zero normal gets an identity frame, and right and forward keep their previous
            // values.
            if (Comparer.IsEquivalent(this.normal, Vector3.zero))
            {
                axisMatrix.m = axisMatrix.inv_m = Matrix4x4.identity;
                return;
            }
            this.right = new Vector3();
            // Near-vertical normals use the normalised normal × +X, because a cross product with
            // up would be close to zero. Example: normal (0,1,0) gives right (0,0,-1) and forward
            // (-1,0,0).
            if (Mathf.Abs(this.normal.y) > 0.98f)
            {
                float num = 1f / Mathf.Sqrt(this.normal.y * this.normal.y + this.normal.z * this.normal.z);
                this.right.x = 0f;
                this.right.y = this.normal.z * num;
                this.right.z = -this.normal.y * num;
            }
            else if (this.normal.y > 0f)
            {
                this.right = Vector3.Cross(this.normal, Vector3.up);
            }
            else
            {
                this.right = Vector3.Cross(this.normal, Vector3.down);
            }
            this.right.Normalize();
            this.forward = Vector3.Cross(this.normal, this.right).normalized;


            this.axisMatrix.m = new Matrix4x4();
            // Rows right, forward and normal, so multiplying a world vector yields its dot product
            // with each axis.
            this.axisMatrix.m.SetRow(0, new Vector4(this.right.x, this.right.y, this.right.z, 0f));
            this.axisMatrix.m.SetRow(1, new Vector4(this.forward.x, this.forward.y, this.forward.z, 0f));
            this.axisMatrix.m.SetRow(2, new Vector4(this.normal.x, this.normal.y, this.normal.z, 0f));
            this.axisMatrix.m.SetRow(3, new Vector4(0f, 0f, 0f, 1f));
            // FromPlaneCoord uses this transpose to map plane coordinates back to world space.
            this.axisMatrix.inv_m = this.axisMatrix.m.transpose;
        }

        public override bool Equals(object obj)
        {
            if (obj is PlaneEx)
            {
                PlaneEx item = (PlaneEx)obj;
                // A boxed PlaneEx compares through ==, so the same tolerances apply.
                return this == item;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Equality uses tolerances, so no field can be hashed consistently; every plane
            // shares one hash code.
            var hashCode = -1103097826;
            return hashCode;
        }
    }
}
