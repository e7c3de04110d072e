/*
 * Filters hotspot placement by face direction. Six flags choose which world axes a face's UV
 * layout may align with, and GetRotation turns a face plane's normal and right vector into the set
 * of rotations those flags allow. The filter entry point intersects that set with the rotations
 * already allowed by earlier rules. It passes, and raises priority by one, when any rotation
 * remains. Clone and Copy carry the flags between rule instances on top of the base rule's own
 * fields.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class HotspotUVDirectRule : HotspotRule, IHotspotFilterRule
    {
        [SerializeField]
        public bool XPlus = false;
        [SerializeField]
        public bool XMinus = false;
        [SerializeField]
        public bool YPlus = false;
        [SerializeField]
        public bool YMinus = false;
        [SerializeField]
        public bool ZPlus = false;
        [SerializeField]
        public bool ZMinus = false;
            

        /// <summary>
        /// These limits are static and shared by every instance. angleTestMax is computed from
        /// angleTestMin at type initialization, which gives 179 only because angleTestMin is
        /// declared first.
        /// </summary>
        private static float angleTestMin = 1;
        private static float angleTestCenter = 90;
        private static float angleTestMax = 180 - angleTestMin;
        
        #region RULE
        // 회전에 대해서 메쉬의 방향
        // UV축이 어느 축에 정렬되어 있는지에 밤안 테스트
        public override HotspotRule Clone()
        {
            var newRule = new HotspotUVDirectRule();
            newRule.Copy(this);
            return newRule;
        }

        public override void Copy(HotspotRule source)
        {
            base.Copy(source);
            // When the source is another kind of rule, only the base fields are copied and the
            // flags keep their current values.
            var rule = source as HotspotUVDirectRule;
            if (rule != null)
            {
                XPlus = rule.XPlus;
                XMinus = rule.XMinus;
                YPlus = rule.YPlus;
                YMinus = rule.YMinus;
                ZPlus = rule.ZPlus;
                ZMinus = rule.ZMinus;
            }
        }
        
        private static bool AngleTest(float angle)
        {
            // The bounds are strict: 1 and 179 degrees both fail, so an angle must lie inside the
            // open range to count as not aligned with the reference axis.
            return angle > angleTestMin && angle < angleTestMax;
        }

        public IHotspotFilterRule.Rotation GetRotation(PlaneEx plane)
        {
            IHotspotFilterRule.Rotation allowRotation = IHotspotFilterRule.Rotation.None;

            // The normal-to-up angle picks the branch. Strictly between 1 and 179 degrees is a
            // side face; otherwise the face points up or down.
            float angle = Vector3.Angle(plane.Normal, Vector3.up);
            float angleRightX = Vector3.Angle(plane.Right, Vector3.right);
            float angleRightZ = Vector3.Angle(plane.Right, Vector3.forward);
            
            if (AngleTest(angle))
            {
                if (YPlus)
                    allowRotation |= IHotspotFilterRule.Rotation.Up;
                if (YMinus)
                    allowRotation |= IHotspotFilterRule.Rotation.Down;

                // Example: normal (1,0,0) with right (0,0,1) gives angle 90, angleRightX 90 and
                // angleRightZ 0. Only this block runs: ZPlus adds Left, and the X flags are
                // skipped because angleRightZ fails the test.
                if (AngleTest(angleRightX))
                {
                    if (ZPlus)
                    {
                        // The side of 90 degrees from forward tells which way the right vector
                        // faces along Z, so the ZPlus and ZMinus flags map to opposite rotations.
                        if (angleRightZ > angleTestCenter)
                            allowRotation |= IHotspotFilterRule.Rotation.Right;
                        else
                            allowRotation |= IHotspotFilterRule.Rotation.Left;
                    }
                    if (ZMinus)
                    {
                        if (angleRightZ > angleTestCenter)
                            allowRotation |= IHotspotFilterRule.Rotation.Left;
                        else
                            allowRotation |= IHotspotFilterRule.Rotation.Right;
                    }
                }
                if (AngleTest(angleRightZ))
                {
                    if (XPlus)
                    {
                        if (angleRightX > angleTestCenter)
                            allowRotation |= IHotspotFilterRule.Rotation.Right;
                        else
                            allowRotation |= IHotspotFilterRule.Rotation.Left;
                    }
                    if (XMinus)
                    {
                        if (angleRightX > angleTestCenter)
                            allowRotation |= IHotspotFilterRule.Rotation.Left;
                        else
                            allowRotation |= IHotspotFilterRule.Rotation.Right;
                    }
                }
            }
            else
            {
                // Above 179 degrees the face points down, and the Z flags give the opposite Left
                // and Right to the up-facing branch. An angle of exactly 179 fails both tests and
                // takes the up-facing branch.
                if (angle > angleTestMax)
                {
                    if (XMinus)
                        allowRotation |= IHotspotFilterRule.Rotation.Up;
                    if (XPlus)
                        allowRotation |= IHotspotFilterRule.Rotation.Down;

                    if (ZMinus)
                        allowRotation |= IHotspotFilterRule.Rotation.Right;
                    if (ZPlus)
                        allowRotation |= IHotspotFilterRule.Rotation.Left;
                }
                else
                {
                    if (XMinus)
                        allowRotation |= IHotspotFilterRule.Rotation.Up;
                    if (XPlus)
                        allowRotation |= IHotspotFilterRule.Rotation.Down;

                    if (ZMinus)
                        allowRotation |= IHotspotFilterRule.Rotation.Left;
                    if (ZPlus)
                        allowRotation |= IHotspotFilterRule.Rotation.Right;
                }
            }
            return allowRotation;
        }
        
        bool IHotspotFilterRule.Filtered(AABB aabb, Vector3[] planePos, Vector2[] planeUV, int[] outlineIndices, PlaneEx plane, ref IHotspotFilterRule.Rotation allowRotation, ref float priorty)
        {
            // The incoming allowRotation is only narrowed, never widened, so rules applied in
            // sequence keep only the rotations every rule allows.
            allowRotation &= GetRotation(plane);
            if (allowRotation != IHotspotFilterRule.Rotation.None)
            {
                priorty += 1;
                return true;
            }
            allowRotation = IHotspotFilterRule.Rotation.None;
            return false;
        }
        #endregion
    }
}
