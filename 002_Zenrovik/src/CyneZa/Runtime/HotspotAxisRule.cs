/*
 * Filters hotspot layouts by how a face's normal points relative to world up and down. Filtered
 * builds a list of angular distances for the chosen axis mode. It accepts the face when any
 * distance is within LimitAngle, adding 1 to the priority. Otherwise it adds a fraction between 0
 * and 1 that grows as the closest distance shrinks, and rejects the face. Every rotation is
 * allowed for any plane.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class HotspotAxisRule : HotspotRule, IHotspotFilterRule
    {
        public enum HotspotAxis
        {
            TopOnly,
            BottomOnly,
            TopBottom,
            SideOnly,
            TopSide,
            BottomSide
        }

        [SerializeField]
        public HotspotAxis AxisType;

        [SerializeField]
        public float LimitAngle;

        public override HotspotRule InitRule(CyneZaHotspot ActiveHotspot, HotspotLayout hotspotLayout)
        {
            // Resets to TopOnly with a tolerance of 0.001 degrees, so only faces pointing almost
            // exactly up match.
            AxisType = HotspotAxis.TopOnly;
            LimitAngle = 0.001f;
            return base.InitRule(ActiveHotspot, hotspotLayout);
        }

        IHotspotFilterRule.Rotation IHotspotFilterRule.GetRotation(PlaneEx plane)
        {
            // The axis test does not restrict rotation.
            return IHotspotFilterRule.Rotation.All;
        }

        bool IHotspotFilterRule.Filtered(AABB aabb, Vector3[] planePos, Vector2[] planeUV, int[] outlineIndices,
            PlaneEx plane, ref IHotspotFilterRule.Rotation allowRotation, ref float priorty)
        {
            // The hotspot pass hands the face's reversed plane (its UV frame): the face itself faces the other way.
            plane.Normal = -plane.Normal;
            // Starts at the largest possible angle, so a mode that adds no angles gives a priority
            // gain of 0.
            float minAngle = 180;
            List<float> angleList = new List<float>();

            switch (AxisType)
            {
                case HotspotAxis.TopOnly:
                    angleList.Add(Vector3.Angle(plane.Normal, Vector3.up));
                    break;
                case HotspotAxis.BottomOnly:
                    angleList.Add(Vector3.Angle(plane.Normal, Vector3.down));
                    break;
                case HotspotAxis.TopBottom:
                    angleList.Add(Vector3.Angle(plane.Normal, Vector3.up));
                    angleList.Add(Vector3.Angle(plane.Normal, Vector3.down));
                    break;
                case HotspotAxis.SideOnly:
                    // A side face's normal is 90 degrees from up, so 90 minus the angle is 0, and
                    // Abs below handles tilts either way. Example: a normal 30 degrees from up
                    // gives 60.
                    angleList.Add(90 - Vector3.Angle(plane.Normal, Vector3.up));
                    angleList.Add(90 - Vector3.Angle(plane.Normal, Vector3.down));
                    break;
                case HotspotAxis.TopSide:
                    angleList.Add(Vector3.Angle(plane.Normal, Vector3.up));
                    angleList.Add(90 - Vector3.Angle(plane.Normal, Vector3.up));
                    angleList.Add(90 - Vector3.Angle(plane.Normal, Vector3.down));
                    break;
                case HotspotAxis.BottomSide:
                    angleList.Add(Vector3.Angle(plane.Normal, Vector3.down));
                    angleList.Add(90 - Vector3.Angle(plane.Normal, Vector3.up));
                    angleList.Add(90 - Vector3.Angle(plane.Normal, Vector3.down));
                    break;
            }

            foreach (var angle in angleList)
            {
                float minAmt = Mathf.Abs(angle);
                if (minAmt <= LimitAngle)
                {
                    priorty += 1;
                    return true;
                }

                // Only angles that missed reach here, so minAngle ends as the closest miss.
                minAngle = Mathf.Min(minAngle, minAmt);
            }

            // A near miss still adds how close it came (under the 1 of a match), so the nearest
            // layout wins when none matches.
            priorty += (180 - minAngle) / 180;
            // Example: in TopOnly mode with the normal 45 degrees from up, the face misses and
            // priority gains (180 - 45) / 180 = 0.75.
            return false;
        }

        public override HotspotRule Clone()
        {
            HotspotAxisRule rule = new HotspotAxisRule();
            rule.Copy(this);
            return rule;
        }

        public override void Copy(HotspotRule source)
        {
            base.Copy(source);
            // A source of another rule type copies only the base fields.
            if (source is HotspotAxisRule rule)
            {
                AxisType = rule.AxisType;
                LimitAngle = rule.LimitAngle;
            }
        }
    }
}
