/*
 * Stores the rigging display colors and the weight-coloring switch as static settings that affect
 * the scene view. Each setter writes through the shared PropertiesObject, whose change
 * notifications are relayed as the static PropertyChanged event with a null sender. The field
 * initializers supply the values held before anything is assigned.
 */
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
  [UMPropertyGroup("CyneZa", Category = "Rigging")]
  [UMSettings]
  [Priority(30)]
  public static class RiggingSettings {
    private static readonly PropertiesObject obj = new PropertiesObject(typeof(RiggingSettings));

    static RiggingSettings()
    {
      // Hooked in the static constructor so every SetField on obj is forwarded to PropertyChanged.
      obj.PropertyChanged += InvokePropertyChangedEvent;
    }

    #region Rigging
    private static Color riggingBoneColor = new Color(0f, 0f, 255f);

    [UMProperty(DefaultValue = "#0000ff", OtherKey = "CyneZa.Ed Mesh.RiggingBoneColor")]
    [AffectsSceneView]
    public static Color RiggingBoneColor
    {
      get
      {
        return riggingBoneColor;
      }
      set
      {
        obj.SetField(ref riggingBoneColor, value);
      }
    }

    private static Color riggingSelectedBoneColor = new Color(255f, 255f, 0f);

    [UMProperty(DefaultValue = "#ffff00", OtherKey = "CyneZa.Ed Mesh.RiggingSelectedBoneColor")]
    [AffectsSceneView]
    public static Color RiggingSelectedBoneColor
    {
      get
      {
        return riggingSelectedBoneColor;
      }
      set
      {
        obj.SetField(ref riggingSelectedBoneColor, value);
      }
    }

    /// <summary>
    /// Color32 takes bytes in the range 0–255 and converts them to Color's 0–1 range, so alpha 107
    /// becomes 107/255, about 0.42.
    /// </summary>
    private static Color riggingWeightLowColor = new Color32(0, 0, 0, 107);

    [UMProperty(DefaultValue = "#000000E6", OtherKey = "CyneZa.Ed Mesh.RiggingWeightLowColor")]
    [AffectsSceneView]
    public static Color RiggingWeightLowColor
    {
      get
      {
        return riggingWeightLowColor;
      }
      set
      {
        obj.SetField(ref riggingWeightLowColor, value);
      }
    }

    /// <summary>
    /// Uses the same byte-to-float conversion, giving white with alpha 107/255, about 0.42.
    /// </summary>
    private static Color riggingWeightHighColor = new Color32(255, 255, 255, 107);

    [UMProperty(DefaultValue = "#FFFFFFFF", OtherKey = "CyneZa.Ed Mesh.RiggingWeightHighColor")]
    [AffectsSceneView]
    public static Color RiggingWeightHighColor
    {
      get
      {
        return riggingWeightHighColor;
      }
      set
      {
        obj.SetField(ref riggingWeightHighColor, value);
      }
    }

    /// <summary>
    /// All four bytes are given, so alpha 255 maps to 1 and the blue is opaque.
    /// </summary>
    private static Color riggingWeightBrushColor = new Color32(0, 0, 255, 255);

    [UMProperty(DefaultValue = "#0000ff", OtherKey = "CyneZa.Ed Mesh.RiggingWeightBrushColor")]
    [AffectsSceneView]
    public static Color RiggingWeightBrushColor
    {
      get
      {
        return riggingWeightBrushColor;
      }
      set
      {
        obj.SetField(ref riggingWeightBrushColor, value);
      }
    }

    /// <summary>
    /// A boolean switch stored the same way as the colors, defaulting to true.
    /// </summary>
    private static bool riggingWeightRGBColor = true;

    [UMProperty(DefaultValue = "true", OtherKey = "CyneZa.Ed Mesh.RiggingWeightRGBColor", DisplayName = "Rigging Weight RGB Color")]
    [AffectsSceneView]
    public static bool RiggingWeightRGBColor
    {
      get
      {
        return riggingWeightRGBColor;
      }
      set
      {
        obj.SetField(ref riggingWeightRGBColor, value);
      }
    }


    #endregion

    public static event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    private static void InvokePropertyChangedEvent(string propertyName)
    {
      // Nothing is raised when there are no subscribers; the sender is null because the class is
      // static.
      if (PropertyChanged != null)
        PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
  }
}
