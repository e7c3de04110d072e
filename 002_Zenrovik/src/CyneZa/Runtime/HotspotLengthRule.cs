/*
 * Filter rule that scores how well a UV island's bounding-box size fits a hotspot rectangle and
 * which rotations suit it. InitRule derives the accepted size range from the hotspot layout;
 * FilterRule scores the box as-is and with width and height swapped, adds the better score to the
 * running priority and narrows the allowed rotations to match. The filter result is always false.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class HotspotLengthRule : HotspotRule, IHotspotFilterRule
    {

        [SerializeField] public bool IsEnableMinU;
        [SerializeField] public float MinU;

        [SerializeField] public bool IsEnableMinV;
        [SerializeField] public float MinV;

        [SerializeField] public bool IsEnableMaxU;
        [SerializeField] public float MaxU;

        [SerializeField] public bool IsEnableMaxV;
        [SerializeField] public float MaxV;

        public override HotspotRule InitRule(CyneZaHotspot ActiveHotspot, HotspotLayout hotspotLayout)
        {
            // Example: a 2 x 1 rectangle at magnification 1 gives U from 1.5 to 2.5 and V from
            // 0.75 to 1.25.
            Vector3 hotspotSize = hotspotLayout.GetRectangle().GetSize() * ActiveHotspot.DefaultMagnification;

            IsEnableMinU = true;
            IsEnableMaxU = true;
            IsEnableMinV = true;
            IsEnableMaxV = true;
            MinU = hotspotSize.x * 0.75f;
            MaxU = hotspotSize.x * 1.25f;
            MinV = hotspotSize.y * 0.75f;
            MaxV = hotspotSize.y * 1.25f;

            return base.InitRule(ActiveHotspot, hotspotLayout);
        }

        bool IHotspotFilterRule.Filtered(AABB aabb,
            Vector3[] planePos,
            Vector2[] planeUV,
            int[] outlineIndices,
            PlaneEx plane,
            ref IHotspotFilterRule.Rotation allowRotation,
            ref float priorty)
        {

            return FilterRule(aabb.GetSize(), new AABB(new Vector2(MinU, MinV), new Vector2(MaxU, MaxV)), ref allowRotation, ref priorty);
        }

        /// <summary>
        /// No rotation is excluded up front; FilterRule narrows it per candidate.
        /// </summary>
        IHotspotFilterRule.Rotation IHotspotFilterRule.GetRotation(PlaneEx plane)
        {
            return IHotspotFilterRule.Rotation.All;
        }

        /// <summary>
        /// Sum of two terms, each in 0 to 1 for nonnegative gaps: 1 minus atan of the total gap in
        /// degrees over 90, plus 1 over 1 plus the aspect-ratio difference. Each gap is the
        /// distance to the nearer bound, so a size strictly inside the range still has a gap.
        /// Example with the range above: size (2,1) has gaps 0.5 and 0.25, atan(0.75) is about 36.9
        /// degrees, giving 0.59 + 1 = 1.59.
        /// </summary>
        public static float GabPriority(Vector2 aabbSize, AABB lengthRule)
        {
            float gabX = Mathf.Min(Mathf.Abs(aabbSize.x - lengthRule.Max.x), Mathf.Abs(aabbSize.x - lengthRule.Min.x));
            float gabY = Mathf.Min(Mathf.Abs(aabbSize.y - lengthRule.Max.y), Mathf.Abs(aabbSize.y - lengthRule.Min.y));

            float hotspotRatio = lengthRule.Max.x / lengthRule.Max.y;
            float aabbRatio = aabbSize.x / aabbSize.y;

            return (1.0f - Mathf.Atan(gabX + gabY) * Mathf.Rad2Deg / 90.0f) + 1.0f / (1.0f + Mathf.Abs(hotspotRatio - aabbRatio));
        }

        /// <summary>
        /// Swapped, (1,2) against the same range scores about 0.43 + 0.4 = 0.83, so (2,1) wins and
        /// only 0 and 180 degrees are allowed; a tie allows every rotation.
        /// </summary>
        public static bool FilterRule(Vector2 uvAABBSize, AABB lengthRule, ref IHotspotFilterRule.Rotation allowRotation, ref float priorty)
        {
            float gab = GabPriority(uvAABBSize, lengthRule);

            Vector2 temp = uvAABBSize;
            float temp2 = uvAABBSize.x; temp.x = temp.y; temp.y = temp2;
            float gab2 = GabPriority(temp, lengthRule);

            if (gab > gab2)
            {
                allowRotation = IHotspotFilterRule.Rotation.Degree_0 | IHotspotFilterRule.Rotation.Degree_180;
                priorty += gab;
            }
            else if (gab < gab2)
            {
                allowRotation = IHotspotFilterRule.Rotation.Degree_90 | IHotspotFilterRule.Rotation.Degree_270;
                priorty += gab2;
            }
            else
            {
                allowRotation = IHotspotFilterRule.Rotation.All;
                priorty += gab;
            }

            return false;
        }

        public override HotspotRule Clone()
        {
            var result = new HotspotLengthRule();
            result.Copy(this);
            return result;
        }

        /// <summary>
        /// Base fields are always copied; the flags and bounds only when source is a
        /// HotspotLengthRule, otherwise they keep their current values.
        /// </summary>
        public override void Copy(HotspotRule source)
        {
            base.Copy(source);
            var sourceLengthRule = source as HotspotLengthRule;
            if (sourceLengthRule != null)
            {
                IsEnableMinU = sourceLengthRule.IsEnableMinU;
                MinU = sourceLengthRule.MinU;

                IsEnableMinV = sourceLengthRule.IsEnableMinV;
                MinV = sourceLengthRule.MinV;

                IsEnableMaxU = sourceLengthRule.IsEnableMaxU;
                MaxU = sourceLengthRule.MaxU;

                IsEnableMaxV = sourceLengthRule.IsEnableMaxV;
                MaxV = sourceLengthRule.MaxV;
            }
        }
    }
}
