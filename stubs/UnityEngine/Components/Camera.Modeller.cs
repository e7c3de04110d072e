/*
 * The rest of the stand-in for Unity's Camera that the modeller uses: the camera being drawn
 * (current, none outside drawing), its pixel rectangle (the screen), clip planes and the matrices
 * between world, view and screen for its perspective.
 */
namespace UnityEngine
{
    public partial class Camera
    {
        public static Camera current { get; set; }

        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;

        private Rect? m_PixelRect;

        /// <summary>The part of the screen it draws to, the whole screen unless set.</summary>
        public Rect pixelRect
        {
            get => m_PixelRect ?? new Rect(0, 0, Screen.width, Screen.height);
            set => m_PixelRect = value;
        }

        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        /// <summary>World to camera space, with the camera looking down -z as in Unity.</summary>
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix;

        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                float f = 1f / (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                var m = new Matrix4x4();
                m.m00 = f / aspect;
                m.m11 = f;
                m.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
                m.m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
                m.m32 = -1f;
                return m;
            }
        }

        /// <summary>The point in pixels, (0, 0) at the bottom left, with z its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            float h = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = local.z == 0f ? 1e-6f : local.z;
            return new Vector3(
                (local.x / (z * h * aspect) + 1f) * 0.5f * Screen.width,
                (local.y / (z * h) + 1f) * 0.5f * Screen.height,
                local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3(
                (2f * position.x / Screen.width - 1f) * h * aspect * position.z,
                (2f * position.y / Screen.height - 1f) * h * position.z,
                position.z);
            return transform.TransformPoint(local);
        }
    }
}
