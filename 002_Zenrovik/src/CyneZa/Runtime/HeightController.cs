/*
 * Measures height above a floor plane, given by a normal and a pivot, either from a mouse ray or
 * from a point, with optional world-grid snapping. The ray version intersects the ray with an
 * upright plane through the pivot, then measures that hit point's distance from the floor.
 */
using Zenrovik.UModeler.UI;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class HeightController
    {
        public Vector3 Pivot { get; private set; }
        public PlaneEx FloorPlane { get; private set; }
        public HeightController()
        {
            Init();
        }

        public HeightController(Vector3 inNormal, Vector3 inPivot)
        {
            Init(inNormal, inPivot);
        }

        /// <summary>
        /// With the default plane, IsValid fails, so both CalculateHeight overloads return 0 until
        /// Init is given a normal and a pivot.
        /// </summary>
        public void Init()
        {
            Pivot = Vector3.zero;
            FloorPlane = default(PlaneEx);
        }

        public void Init(Vector3 inNormal, Vector3 inPivot)
        {
            Pivot = inPivot;
            FloorPlane = new PlaneEx(inNormal, inPivot);
        }

        public float CalculateHeight(Camera camera, Ray ray, bool enableSnap = true)
        {
            if (!FloorPlane.IsValid)
            {
                return 0f;
            }

            var localTM = CyneZaEditableMeshUtility.GetCurrentLocalTM();

            // The camera's axes are moved into the current local space, so they can be compared
            // with the floor normal.
            var axis = new Vector3[]
            {
                localTM.MultiplyVector(camera.transform.right),
                localTM.MultiplyVector(camera.transform.up),
                localTM.MultiplyVector(camera.transform.forward)
            };
            int minDotTpye = 0;
            float minDot = 1f;

            // Picks the camera axis least aligned with the floor normal. For an up normal and a
            // level camera, that is right or forward rather than up.
            for (int i = 0; i < axis.Length; i++)
            {
                float dot = Vector3.Dot(FloorPlane.Normal, axis[i]);
                if (Mathf.Abs(dot) < minDot)
                {
                    minDot = Mathf.Abs(dot);
                    minDotTpye = i;
                }
            }

            Vector3 pivot = this.Pivot;
            Vector3 p0 = Pivot + FloorPlane.Normal;
            Vector3 p1 = Pivot + axis[minDotTpye];
            // This plane contains the floor normal and the chosen camera axis. Because it stands
            // upright against the floor, where the ray crosses it maps mouse motion to height.
            PlaneEx plane = new PlaneEx(pivot, p0, p1);


            float t;
            // A miss, or a hit behind the ray origin (t ≤ 0), gives a height of 0.
            if (plane.Rayhit(ray, out t) && t > 0)
            {
                if (enableSnap)
                {
                    // Snapping moves the hit point onto the world grid of the active mesh's
                    // transform before it is measured. With no active mesh, a null transform is
                    // passed.
                    return FloorPlane.CalcDistanceToPoint(Zenrovik.UModeler.UI.Application.Current.WorldGridPosition(CyneZaEditableMeshEvents.ActiveCurrent?.transform, ray.origin + ray.direction * t));
                }
                else
                {
                    return FloorPlane.CalcDistanceToPoint(ray.origin + ray.direction * t);
                }
            }

            return 0f;
        }

        /// <summary>
        /// Gives the same measurement for a known point, without any ray casting.
        /// </summary>
        public float CalculateHeight(Vector3 pos, bool enableSnap = true)
        {
            if (!FloorPlane.IsValid)
            {
                return 0f;
            }

            if (enableSnap)
            {
                return FloorPlane.CalcDistanceToPoint(Zenrovik.UModeler.UI.Application.Current.WorldGridPosition(CyneZaEditableMeshEvents.ActiveCurrent?.transform, pos));
            }
            else
            {
                return FloorPlane.CalcDistanceToPoint(pos);
            }
        }
    }

}
