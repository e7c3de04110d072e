/* Stand-in for Unity's GL: immediate-mode drawing, which does nothing here. */
namespace UnityEngine
{
    public static class GL
    {
        /// <summary>
        /// Only a stored value: the matrix calls below never change it, unlike Unity's.
        /// </summary>
        public static Matrix4x4 modelview { get; set; } = Matrix4x4.identity;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadIdentity() { }
        public static void LoadOrtho() { }
        public static void LoadProjectionMatrix(Matrix4x4 mat) { }
        public static void Viewport(Rect pixelRect) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }
}
