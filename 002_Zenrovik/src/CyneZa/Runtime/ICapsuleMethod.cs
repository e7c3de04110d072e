/*
 * Capsule contract with a display flag, a bone matrix, settable end points with outer and inner
 * radii at each end, and callbacks for selection and change.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public interface ICapsuleMethod
    {
        bool IsDisplay { get; }
        Matrix4x4 BoneMatrix { get; }
        Vector3 CapsuleStart { get; set; }
        Vector3 CapsuleEnd { get; set; }
        float RadiusStart { get; set; }
        float RadiusEnd { get; set; }
        float RadiusInnerStart { get; set; }
        float RadiusInnerEnd { get; set; }

        void CapsuleSelectedCallback(int selectedPoint, bool isEnter);
        void CapsuleChangedCallback();
    }
}
