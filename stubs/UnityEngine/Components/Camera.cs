/* Stand-in for Unity's Camera: a perspective view that turns screen points into rays; main is the first active camera
 * tagged MainCamera. Nothing is rendered. */
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();

        /// <summary>The vertical field of view in degrees.</summary>
        public float fieldOfView = 60f;

        public Camera() { all.Add(this); }

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c == null);
                return all.Find(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
            }
        }

        public float aspect { get { return (float)Screen.width / Screen.height; } }

        /// <summary>The ray from the camera through a point in pixels, (0, 0) at the bottom left.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float h = (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((2f * pos.x / Screen.width - 1f) * h * aspect, (2f * pos.y / Screen.height - 1f) * h, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}
