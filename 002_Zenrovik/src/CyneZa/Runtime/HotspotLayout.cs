/*
 * Describes one hotspot region in UV space as a list of corner points plus a list of rules that
 * decide whether a face fits it. GetOptimal runs the rules that implement IHotspotFilterRule
 * against a face's UV bounds and plane, and each of them can narrow the allowed rotations and
 * adjust the priority through ref parameters. When no length rule exists, a default size window
 * derived from the rectangle and a magnification stands in for one. SetRule keeps at most one rule
 * per exact type, and Copy and Clone clone every rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Zenrovik.CyneZa.Runtime.IHotspotFilterRule;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class HotspotLayout
    {
        [SerializeField]
        public int LayoutIndex;
        [SerializeField]
        public string LayoutName;

        /// <summary>
        /// Corner points; SetRectangle fills in four, and GetRectangle bounds however many there
        /// are.
        /// </summary>
        [SerializeField]
        public List<Vector2> hotspotUVs = new List<Vector2>();
        [SerializeReference]
        public List<HotspotRule> limitRules = new List<HotspotRule>();

        public HotspotLayout Clone()
        {
            HotspotLayout clone = new HotspotLayout();

            clone.Copy(this);

            return clone;
        }

        public void Copy(HotspotLayout sourceData)
        {
            LayoutIndex = sourceData.LayoutIndex;
            LayoutName = sourceData.LayoutName;

            hotspotUVs.Clear();
            hotspotUVs.AddRange(sourceData.hotspotUVs);

            limitRules.Clear();
            foreach(var limitRule in sourceData.limitRules)
            {
                limitRules.Add(limitRule.Clone());
            }
        }

        public void SetRectangle(Vector2 pos0, Vector2 pos1)
        {
            // Example: pos0 (1,0) and pos1 (0,1) give min (0,0) and max (1,1), so the corners are
            // stored as (0,0), (1,0), (1,1), (0,1) whatever order the two points arrive in.
            Vector2 min = Vector2.Min(pos0, pos1);
            Vector2 max = Vector2.Max(pos0, pos1);

            hotspotUVs.Clear();
            hotspotUVs.Add(new Vector2(min.x, min.y));
            hotspotUVs.Add(new Vector2(max.x, min.y));
            hotspotUVs.Add(new Vector2(max.x, max.y));
            hotspotUVs.Add(new Vector2(min.x, max.y));
        }

        public bool GetOptimal(AABB uvAABB, Vector3[] planePos, Vector2[] planeUV, int[] outlineIndices, PlaneEx plane,float defaultMagnification, out Rotation allowRotation, ref float priorty)
        {
            bool filteredAll = true;

            allowRotation = Rotation.All;

            bool hasNotHasFilteredRule = true;
            bool hasNotDefaultLength = true;
            foreach (var limitRule in limitRules)
            {
                // A length rule counts even when it is not a filter rule, and it switches off the
                // default length check below.
                if (limitRule is HotspotLengthRule)
                {
                    hasNotDefaultLength = false;
                }
                if (limitRule is IHotspotFilterRule filterRule)
                {
                    hasNotHasFilteredRule = false;
                    var filtered = filterRule.Filtered(uvAABB, planePos, planeUV, outlineIndices, plane, ref allowRotation, ref priorty);

                    if (filtered == false)
                    {
                        filteredAll = false;
                    }
                }
            }

            // Runs only when every filter rule passed; it changes only rotation and priority, not
            // the return value.
            if(filteredAll && hasNotDefaultLength && defaultMagnification > 0)
            {
                HotspotLengthRule.FilterRule(uvAABB.GetSize(), GetDefaultLength(defaultMagnification), ref allowRotation, ref priorty);
            }

            // A layout with no filter rules returns false even though filteredAll stays true.
            return filteredAll && !hasNotHasFilteredRule;
        }

        public AABB GetRectangle()
        {
            AABB rectAABB = new AABB();
            rectAABB.Reset();

            foreach (var hotspotUVIt in hotspotUVs)
            {
                rectAABB.Add(hotspotUVIt);
            }

            return rectAABB;
        }

        public Rotation GetRotation(PlaneEx plane)
        {
            Rotation allowRotation = Rotation.All;

            foreach (var limitRule in limitRules)
            {
                if (limitRule is IHotspotFilterRule filterRule)
                {
                    // Each filter rule can only remove rotations; with no filter rules the result
                    // is Rotation.All.
                    allowRotation &= filterRule.GetRotation(plane);
                }
            }

            return allowRotation;
        }

        public AABB GetDefaultLength(float defaultMagnification)
        {
            AABB hotspotUVAABB = this.GetRectangle();
            Vector3 uvDefaultSize = hotspotUVAABB.GetSize() * defaultMagnification;

            // Accepts 75% to 125% of the scaled rectangle. Example: a 0.2 by 0.1 rectangle with
            // magnification 2 becomes 0.4 by 0.2, so the range runs from (0.3, 0.15) to (0.5,
            // 0.25).
            return new AABB(uvDefaultSize * 0.75f, uvDefaultSize * 1.25f);
        }

        public void MoveDelta(Vector2 delta)
        {
            for (int i = 0; i < hotspotUVs.Count; i++)
            {
                hotspotUVs[i] += delta;
            }
        }

        public HotspotRule GetRule(Type hotspotRuleType)
        {
            // Matches the exact runtime type only, so a subclass of the requested type is not
            // found; null entries are skipped.
            return limitRules.Find((a) => a?.GetType() == hotspotRuleType);
        }

        public T GetRule<T>() where T : HotspotRule
        {

            return GetRule(typeof(T)) as T;
        }

        public void SetRule(HotspotRule rule)
        {
            var orginalRule = GetRule(rule.GetType());

            if (orginalRule != null)
            {
                // Copies into the existing instance, which keeps its place in limitRules;
                // otherwise the passed instance itself is appended.
                orginalRule.Copy(rule);
            }
            else
            {
                limitRules.Add(rule);
            }
        }
    }
}
