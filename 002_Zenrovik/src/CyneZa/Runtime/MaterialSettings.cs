/*
 * Holds the editor's default-material look as static settings and pushes each change onto the
 * bundled gray material. Every setter stores its value through the shared PropertiesObject, whose
 * PropertyChanged is relayed as this class's static event with a null sender. Handlers tagged with
 * OnPropertyChanged reapply texture, color, smoothness or tiling to
 * EditorMaterials.DefaultMaterial, but only when that material is the one loaded from Resources
 * for the active render pipeline, so a user-assigned material is left alone. GetRenderpipeMode
 * separately classifies the active pipeline asset.
 */
using Zenrovik.UModeler.Models;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime {
  [UMPropertyGroup("CyneZa", Category = "Material")]
  [UMSettings]
  [Priority(50)]
  public static class MaterialSettings
  {
    /// <summary>
    /// Backing store for every property; setters go through its SetField so that changes raise its
    /// PropertyChanged.
    /// </summary>
    private static readonly PropertiesObject obj = new PropertiesObject(typeof(MaterialSettings));

    static MaterialSettings()
    {
      // Hooked once in the static constructor so every SetField on obj reaches this class's
      // PropertyChanged subscribers.
      obj.PropertyChanged += InvokePropertyChangedEvent;
    }

    #region properties

    [UMProperty(DescriptorTypeName = "Zenrovik.CyneZa.Editor.Models.UMPropertyDescriptorDefaultMaterial, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
    [UMPropertyEditor("Zenrovik.CyneZa.Editor.Models.UMPropertyEditorDefaultMaterial, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
    public static Material DefaultMaterial
    {
      get
      {
        // Loaded lazily on first read. With no scriptable pipeline the built-in gray material is
        // used, an asset type whose name contains HDRenderPipelineAsset picks the HDRP variant,
        // one containing UniversalRenderPipelineAsset picks the URP variant, and any other
        // pipeline falls back to the built-in one. If the resource is missing, the field stays
        // null and the load is tried again on the next read.
        if (defaultMaterial == null)
        {
          Material material = Resources.Load(GraphicsSettings.currentRenderPipeline == null ? "Materials/CyneZa_Gray" :
            GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("HDRenderPipelineAsset") ? "Materials/CyneZa_Gray_HDRP" :
            GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("UniversalRenderPipelineAsset") ? "Materials/CyneZa_Gray_URP" :
            "Materials/CyneZa_Gray", typeof(Material)) as Material;
          obj.SetField(ref defaultMaterial, material);
        }
        return defaultMaterial;
      } 
      set
      {
        obj.SetField(ref defaultMaterial, value);
      }
    }
    static Material defaultMaterial;

    [UMProperty(DisplayName = "Texture", Category = "Material", DefaultValue = "Materials/CyneZa_grid_texture")]
    [AffectsSceneView]
    public static Texture2D MaterialTexture
    {
      get
      {
        return materialTexture;
      }
      set
      {
        obj.SetField(ref materialTexture, value);
      }
    }
    private static Texture2D materialTexture;


    [UMProperty(DisplayName = "Smoothness", Category = "Material", DefaultValue = 0.49f)]
    [ValidationRange(0, 1)]
    [AffectsSceneView]
    public static float MaterialSmoothness
    {
      get
      {
        return materialSmoothness;
      }
      set
      {
        obj.SetField(ref materialSmoothness, value);
      }
    }
    private static float materialSmoothness;

    [UMProperty(DisplayName = "Tiling", Category = "Material", DefaultValue = "1.0, 1.0")]
    [AffectsSceneView]
    public static Vector2 MaterialTiling
    {
      get
      {
        return materialTiling;
      }
      set
      {
        obj.SetField(ref materialTiling, value);
      }
    }
    static Vector2 materialTiling;

    [UMProperty(DisplayName = "Color", Category = "Material", DefaultValue = "#999999FF")]
    [AffectsSceneView]
    public static Color MaterialColor
    {
      get
      {
        return materialColor;
      }
      set
      {
        obj.SetField(ref materialColor, value);
      }
    }


    private static Color materialColor;

    public static event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    #endregion


    /// <summary>
    /// True only when the material is the same object as the pipeline-specific gray resource,
    /// chosen by the same rule as the DefaultMaterial getter. The change handlers use this check so
    /// that they never edit any other material.
    /// </summary>
    private static bool IsChangableMaterial(Material material) {
      return Resources.Load(GraphicsSettings.currentRenderPipeline == null ? "Materials/CyneZa_Gray" :
        GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("HDRenderPipelineAsset") ? "Materials/CyneZa_Gray_HDRP" :
        GraphicsSettings.currentRenderPipeline.GetType().Name.Contains("UniversalRenderPipelineAsset") ? "Materials/CyneZa_Gray_URP" :
        "Materials/CyneZa_Gray", typeof(Material)) as Material == material;
    }

    #region Ed Mesh Methods
    [OnPropertyChanged("MaterialTexture", SupressWarning = true)]
    [OnPropertyChanged("DefaultMaterial", SupressWarning = true)]
    private static void OnMaterialTextureChanged()
    {
      var material = EditorMaterials.DefaultMaterial;
      if (material != null && IsChangableMaterial(material))
      {
        // With a texture, the color is forced to white so the texture is not tinted. Without one,
        // the texture slot is cleared and MaterialColor alone sets the tint.
        if (materialTexture != null)
        {
          material.SetTexture("_MainTex", materialTexture);
          material.SetColor("_Color", Color.white);
        }
        else
        {
          material.SetTexture("_MainTex", null);
          material.SetColor("_Color", materialColor);
        }
        material.SetTexture("_MainTex", materialTexture);
      }
    }

    [OnPropertyChanged("MaterialSmoothness", SupressWarning = true)]
    [OnPropertyChanged("DefaultMaterial", SupressWarning = true)]
    private static void OnMaterialSmoothness()
    {
      var material = EditorMaterials.DefaultMaterial;
      if (material != null && IsChangableMaterial(material))
      {
        // Smoothness is validated to 0–1 and written to the shader's _Glossiness property.
        material.SetFloat("_Glossiness", materialSmoothness);
      }
    }

    [OnPropertyChanged("MaterialTiling", SupressWarning = true)]
    [OnPropertyChanged("DefaultMaterial", SupressWarning = true)]
    private static void OnMaterialTilingChanged()
    {
      var material = EditorMaterials.DefaultMaterial;
      if (material != null && IsChangableMaterial(material))
      {
        // Tiling becomes the main texture's scale, so a value of 1, 1 shows the texture once per
        // UV unit.
        material.SetTextureScale("_MainTex", materialTiling);
      }
    }

    [OnPropertyChanged("MaterialColor", SupressWarning = true)]
    [OnPropertyChanged("DefaultMaterial", SupressWarning = true)]
    private static void OnMaterialColorChanged()
    {
      var material = EditorMaterials.DefaultMaterial;
      if (material != null && IsChangableMaterial(material))
      {
        // Uses the same texture-or-color rule as OnMaterialTextureChanged, so the pair stays
        // consistent whichever of the two changes.
        if (materialTexture != null)
        {
          material.SetTexture("_MainTex", materialTexture);
          material.SetColor("_Color", Color.white);
        }
        else
        {
          material.SetTexture("_MainTex", null);
          material.SetColor("_Color", materialColor);
        }
      }
    }

    #endregion

    public enum UnityRenderpipeMode { BuiltIn, URP, HDRP }
    private static void InvokePropertyChangedEvent(string propertyName)
    {
      // The event is static, so the sender passed is null and only the property name identifies
      // the change.
      if (PropertyChanged != null)
        PropertyChanged(null, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
    /// <summary>
    /// Reads GraphicsSettings.renderPipelineAsset and resolves the HDRP asset type by name, so no
    /// compile-time reference to HDRP is needed. No asset means BuiltIn, and the HDRP type or a
    /// subclass of it means HDRP. Every other asset is reported as URP, including when the HDRP
    /// type cannot be resolved.
    /// </summary>
    public static UnityRenderpipeMode GetRenderpipeMode() {
      if (GraphicsSettings.renderPipelineAsset == null) return UnityRenderpipeMode.BuiltIn;
      var hdrpAsset = System.Type.GetType("UnityEngine.Rendering.HighDefinition.HDRenderPipelineAsset, Unity.RenderPipelines.HighDefinition.Runtime, Version = 0.0.0.0, Culture = neutral, PublicKeyToken = null");
      if (hdrpAsset != null) {
        if (GraphicsSettings.renderPipelineAsset.GetType() == hdrpAsset || GraphicsSettings.renderPipelineAsset.GetType().IsSubclassOf(hdrpAsset)) {
          return UnityRenderpipeMode.HDRP;
        }
      }
      return UnityRenderpipeMode.URP;
    }
  }

}
