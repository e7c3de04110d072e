/*
 * Adds a fit-or-anchor mode and four corner flags to a hotspot rule, with support for cloning and
 * copying.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
  [Serializable]
  public class HotspotFitRule : HotspotRule
  {
    public enum FitType {
      Fit = 0,
      Anchor = 1,
    }
    [SerializeField]
    public FitType Type = FitType.Fit;

    [SerializeField]
    public bool LeftBottom = false;

    [SerializeField]
    public bool RightBottom = false;

    [SerializeField]
    public bool RightTop = false;

    [SerializeField]
    public bool LeftTop = false;

    public override HotspotRule Clone()
    {
      // Clone builds a fresh instance and reuses Copy, so any new field only needs to be added to
      // Copy.
      HotspotFitRule rule = new HotspotFitRule();
      rule.Copy(this);
      return rule;
    }

    public override void Copy(HotspotRule source)
    {
      base.Copy(source);

      // A source of another HotspotRule type copies only the base fields and leaves this rule's
      // mode and corner flags unchanged.
      HotspotFitRule rule = source as HotspotFitRule;
      if (rule != null)
      {
        Type = rule.Type;
        LeftBottom = rule.LeftBottom;
        RightBottom = rule.RightBottom;
        RightTop = rule.RightTop;
        LeftTop = rule.LeftTop;
      }
    }
  }

}
