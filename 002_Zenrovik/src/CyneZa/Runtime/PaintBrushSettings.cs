/*
 * Keeps brush-painting and image-generation settings as static properties on one static class.
 * Each property is backed by a private static field. Almost every setter writes through the shared
 * PropertiesObject obj with SetField(ref field, value, name), so the write itself happens in one
 * place; three auto-properties near the end bypass it. The two min/max pairs call each other's
 * setters so that the minimum never ends above the maximum. ActualOpacity combines Opacity, pen
 * pressure and the opacity bounds into a fraction. Attributes carry display names, categories,
 * defaults and validation ranges or sets, but the setters do not clamp to those ranges.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [UMSettings]
    [UMPropertyGroup]
    public static class PaintBrushSettings
    {
        /// <summary>
        /// One PropertiesObject built from this type. Every SetField-based setter passes its
        /// backing field by ref together with its own property name, so that name must match the
        /// property. Static field initializers run in textual order, so this object exists before
        /// the collections declared at the end of the class.
        /// </summary>
        static readonly PropertiesObject obj = new PropertiesObject(typeof(PaintBrushSettings));
        /// <summary>
        /// DefaultValue lives only in the attribute. The backing field below starts at the C#
        /// default (false here) until something applies the attribute's value or calls the setter.
        /// The same holds for every attributed property in this class.
        /// </summary>
        [UMProperty(DefaultValue = true, DisplayName = "ScreenSizeBrush", Category = "BrushPaint")]
        public static bool BrushScreenSpace
        {
            get => brushScreenSpace;

            set => obj.SetField(ref brushScreenSpace, value, nameof(BrushScreenSpace));
        }

        static bool brushScreenSpace;
        /// <summary>
        /// Switches ActualOpacity from plain Opacity to pressure-scaled opacity bounded by
        /// MinOpacity and MaxOpacity.
        /// </summary>
        [UMProperty(DefaultValue = false, Category = "Pen")]
        public static bool EnableOpacity
        {
            get => enableOpacity;

            set => obj.SetField(ref enableOpacity, value, nameof(EnableOpacity));
        }

        static bool enableOpacity;
        /// <summary>
        /// ValidationRange is metadata only; the setter below accepts any float and only enforces
        /// the ordering against MaxOpacity.
        /// </summary>
        [UMProperty(DefaultValue = 1f, Category = "Pen")]
        [ValidationRange(0.01f, 1)]
        public static float MinOpacity
        {
            get => minOpacity;
            set
            {
                // Raising the minimum above the current maximum first pushes the maximum up to the
                // same value. Example: min 0.2, max 0.5, set min to 0.8. MaxOpacity becomes 0.8,
                // and its own check (0.8 < 0.2) is false, so the chain stops. Then min becomes
                // 0.8. This single step only holds while min ≤ max was true beforehand.
                if (value > maxOpacity)
                    MaxOpacity = value;
                obj.SetField(ref minOpacity, value, nameof(MinOpacity));
            }
        }

        static float minOpacity;
        [UMProperty(DefaultValue = 1f, Category = "Pen")]
        [ValidationRange(0.01f, 1)]
        public static float MaxOpacity
        {
            get => maxOpacity;
            set
            {
                // Mirror of the MinOpacity rule. Lowering the maximum below the current minimum
                // drags the minimum down to the same value before the maximum is stored. Example:
                // min 0.6, max 0.9, set max to 0.3 gives min 0.3 and then max 0.3.
                if (value < minOpacity)
                    MinOpacity = value;
                obj.SetField(ref maxOpacity, value, nameof(MaxOpacity));
            }
        }

        static float maxOpacity;

        /// <summary>
        /// Derived and not stored: there is no setter and no SetField call. The value is recomputed
        /// from opacity, penPressure and the bounds on every read.
        /// </summary>
        public static float ActualOpacity
        {
            get
            {
                // With pen opacity on, opacity × pressure is clamped between opacity × min and
                // opacity × max, then divided by 100. Example: Opacity 80, pressure 0.5, min 0.2,
                // max 1 gives 40, clamped to [16, 80], so the result is 0.4. With pressure 0 the
                // same settings give 16, so 0.16.
                if (enableOpacity)
                    return Mathf.Clamp(opacity * penPressure, opacity * minOpacity, opacity * maxOpacity) * 0.01f;
                // With pen opacity off, pressure and bounds are ignored: Opacity 80 simply yields
                // 0.8.
                return opacity * 0.01f;
            }
        }
        /// <summary>
        /// Flag for pen-driven brush size. No getter in this class combines it with MinBrushSize or
        /// MaxBrushSize.
        /// </summary>
        [UMProperty(DefaultValue = false, Category = "Pen")]
        public static bool EnableBrushSize
        {
            get => enableBrushSize;

            set => obj.SetField(ref enableBrushSize, value, nameof(EnableBrushSize));
        }

        static bool enableBrushSize;
        [UMProperty(DefaultValue = 1f, Category = "Pen")]
        [ValidationRange(0.01f, 1)]
        public static float MinBrushSize
        {
            get => minBrushSize;
            set
            {
                // Same mutual-update rule as MinOpacity: a new minimum above maxBrushSize raises
                // the maximum first, keeping min ≤ max.
                if (value > maxBrushSize)
                    MaxBrushSize = value;
                obj.SetField(ref minBrushSize, value, nameof(MinBrushSize));
            }
        }

        static float minBrushSize;
        [UMProperty(DefaultValue = 1f, Category = "Pen")]
        [ValidationRange(0.01f, 1)]
        public static float MaxBrushSize
        {
            get => maxBrushSize;
            set
            {
                // Lowering the maximum below minBrushSize pulls the minimum down to the same value
                // before the maximum is written.
                if (value < minBrushSize)
                    MinBrushSize = value;
                obj.SetField(ref maxBrushSize, value, nameof(MaxBrushSize));
            }
        }

        static float maxBrushSize;
        /// <summary>
        /// Size is an integer in 10–500. WorldSize below is a separate float in 0–1 that shows the
        /// same display name "Size" under the "World" category. The two have independent fields, so
        /// changing one never updates the other.
        /// </summary>
        [UMProperty(DefaultValue = 81, Category = "Normal")]
        [ValidationRange(10, 500)]
        public static int Size
        {
            get => size;
            set => obj.SetField(ref size, value, nameof(Size));
        }

        static int size;
        [UMProperty(DefaultValue = 0.1f, DisplayName = "Size", Category = "World")]
        [ValidationRange(0, 1)]
        public static float WorldSize
        {
            get => worldSize;
            set => obj.SetField(ref worldSize, value, nameof(WorldSize));
        }

        static float worldSize;
        /// <summary>
        /// No Category is given, unlike most properties here.
        /// </summary>
        [UMProperty(DefaultValue = true, DisplayName = "Camera Based Select")]
        public static bool FillCameraBased
        {
            get => fillCameraBased;

            set => obj.SetField(ref fillCameraBased, value, nameof(FillCameraBased));
        }

        static bool fillCameraBased;
        /// <summary>
        /// Display name "Erase" under category "NoMask". The flag is stored as-is, with no
        /// interaction with MaskValue in this class.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Erase", Category = "NoMask")]
        public static bool EraseMode
        {
            get => eraseMode;

            set => obj.SetField(ref eraseMode, value, nameof(EraseMode));
        }

        static bool eraseMode;
        [UMProperty(DefaultValue = false, DisplayName = "Triangle Mode")]
        public static bool TriangleMode
        {
            get => triangleMode;

            set => obj.SetField(ref triangleMode, value, nameof(TriangleMode));
        }

        static bool triangleMode;
        /// <summary>
        /// Uses an sd_-prefixed field although it carries no "AI" category.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Projection Only")]
        public static bool ProjectionOnly
        {
            get => sd_projectiononly;
            set => obj.SetField(ref sd_projectiononly, value, nameof(ProjectionOnly));
        }

        static bool sd_projectiononly;
        /// <summary>
        /// Stored as a plain string; the setter does no format or reachability check.
        /// </summary>
        [UMProperty(DefaultValue = "http://localhost:7860", DisplayName = "Address", Category = "AI")]
        public static string Address
        {
            get => sd_address;

            set => obj.SetField(ref sd_address, value, nameof(Address));
        }

        static string sd_address;
        /// <summary>
        /// A single string rather than a collection. Any splitting or joining of history entries is
        /// left to whoever reads or writes it.
        /// </summary>
        [UMProperty(DefaultValue = "", DisplayName = "Prompt History", Category = "AI")]
        public static string PromptHistory
        {
            get => sd_prompt_history;

            set => obj.SetField(ref sd_prompt_history, value, nameof(PromptHistory));
        }

        static string sd_prompt_history;

        [UMProperty(DefaultValue = "", DisplayName = "Prompt", Category = "AI")]
        [UMMetadata("LineCount", 3)]
        public static string Prompt
        {
            get => sd_prompt;

            set => obj.SetField(ref sd_prompt, value, nameof(Prompt));
        }

        static string sd_prompt;
        [UMProperty(DefaultValue = "", DisplayName = "Negative Prompt", Category = "AI")]
        [UMMetadata("LineCount", 3)]
        public static string NegativePrompt
        {
            get => sd_negative_prompt;

            set => obj.SetField(ref sd_negative_prompt, value, nameof(NegativePrompt));
        }

        static string sd_negative_prompt;
        /// <summary>
        /// A long, so the value can exceed int range. The default is the attribute value, not the
        /// field's initial zero.
        /// </summary>
        [UMProperty(DefaultValue = -1L, DisplayName = "Seed", Category = "AI")]
        public static long Seed
        {
            get => sd_seed;

            set => obj.SetField(ref sd_seed, value, nameof(Seed));
        }

        static long sd_seed;
        /// <summary>
        /// The range 1–30 is attribute metadata only; the float setter stores any value.
        /// </summary>
        [UMProperty(DefaultValue = 7.0f, DisplayName = "CFG Scale", Category = "AI")]
        [ValidationRange(1, 30)]
        public static float CFGScale
        {
            get => sd_cfgscale;
            set => obj.SetField(ref sd_cfgscale, value, nameof(CFGScale));
        }

        static float sd_cfgscale;
        /// <summary>
        /// The editor is named by an assembly-qualified type string, which the compiler does not
        /// check. Renaming that type or its assembly would not fail the build. The same string
        /// repeats on every property using that editor.
        /// </summary>
        [UMProperty(DefaultValue = "", DisplayName = "Checkpoint", Category = "AI")]
        [GenAIModelValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string SDModel
        {
            get => sd_model;

            set => obj.SetField(ref sd_model, value, nameof(SDModel));
        }

        static string sd_model;
        [UMProperty(DefaultValue = "Euler a", DisplayName = "Sampler", Category = "AI")]
        [GenAISamplerValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string Sampler
        {
            get => sd_sampler;

            set => obj.SetField(ref sd_sampler, value, nameof(Sampler));
        }

        static string sd_sampler;
        [UMProperty(DefaultValue = 30, DisplayName = "Sampling Step", Category = "AI")]
        [ValidationRange(1, 150)]
        public static int SamplingStep
        {
            get => sd_samplingstep;

            set => obj.SetField(ref sd_samplingstep, value, nameof(SamplingStep));
        }

        static int sd_samplingstep;
        /// <summary>
        /// ValidationSet limits the choice to the discrete values 1, 2, 3 and 4 rather than a
        /// range.
        /// </summary>
        [UMProperty(DefaultValue = 1, DisplayName = "Batch Count", Category = "AI")]
        [ValidationSet(1, 2, 3, 4)]
        public static int BatchCount
        {
            get => sd_batchcount;

            set => obj.SetField(ref sd_batchcount, value, nameof(BatchCount));
        }

        static int sd_batchcount;
        /// <summary>
        /// Has no Category, unlike the neighbouring generation settings.
        /// </summary>
        [UMProperty(DefaultValue = 512, DisplayName = "Image Max Size")]
        [ValidationRange(64, 2048)]
        public static int ImageSize
        {
            get => sd_imagesize;

            set => obj.SetField(ref sd_imagesize, value, nameof(ImageSize));
        }

        static int sd_imagesize;
        [UMProperty(DefaultValue = false, DisplayName = "Tiling", Category = "AI")]
        public static bool Tiling
        {
            get => sd_tiling;

            set => obj.SetField(ref sd_tiling, value, nameof(Tiling));
        }

        static bool sd_tiling;
        [UMProperty(DefaultValue = false, DisplayName = "Restore Faces", Category = "AI")]
        public static bool RestoreFaces
        {
            get => sd_restoreface;

            set => obj.SetField(ref sd_restoreface, value, nameof(RestoreFaces));
        }

        static bool sd_restoreface;
        /// <summary>
        /// DepthMap and MakeDepthMap read and write the same field, sd_usedepth. Setting either
        /// changes what both return. SetField receives the name of whichever property was set.
        /// </summary>
        [UMProperty(DefaultValue = true, DisplayName = "Use Depth Control Net", Category = "AI")]
        public static bool DepthMap
        {
            get => sd_usedepth;

            set => obj.SetField(ref sd_usedepth, value, nameof(DepthMap));
        }

        /// <summary>
        /// Second view of sd_usedepth under category "ProjectionOnly"; see DepthMap above.
        /// </summary>
        [UMProperty(DefaultValue = true, DisplayName = "Make DepthMap", Category = "ProjectionOnly")]
        public static bool MakeDepthMap
        {
            get => sd_usedepth;

            set => obj.SetField(ref sd_usedepth, value, nameof(MakeDepthMap));
        }

        static bool sd_usedepth;

        /// <summary>
        /// Uses an sd_-prefixed field but has no Category.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Generate Repeat")]
        public static bool RepeatGeneration
        {
            get => sd_repeat_generation;

            set => obj.SetField(ref sd_repeat_generation, value, nameof(RepeatGeneration));
        }

        static bool sd_repeat_generation;
        [UMProperty(DefaultValue = "control_sd15_depth [fef5e48e]", DisplayName = "  Controlnet Model", Category = "DepthMap")]
        [GenAIControlnetModelValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string ControlnetModel
        {
            get
            {
                // A null field reads as the same string given in DefaultValue, so callers never
                // see null from this getter. Setting null still stores null, and later reads fall
                // back to the literal again.
                return sd_controlnet_model != null ? sd_controlnet_model : "control_sd15_depth [fef5e48e]";
            }
            set => obj.SetField(ref sd_controlnet_model, value, nameof(ControlnetModel));
        }

        static string sd_controlnet_model;
        /// <summary>
        /// No ValidationRange is attached, so any float, including negatives, is stored.
        /// </summary>
        [UMProperty(DefaultValue = 0.0f, DisplayName = "  Near Distance Margin", Category = "DepthMap2")]
        public static float DepthNearPlane
        {
            get => sd_depthnear;
            set => obj.SetField(ref sd_depthnear, value, nameof(DepthNearPlane));
        }

        static float sd_depthnear;
        [UMProperty(DefaultValue = 0.0f, DisplayName = "  Far Distance Margin", Category = "DepthMap2")]
        public static float DepthFarPlane
        {
            get => sd_depthfar;
            set => obj.SetField(ref sd_depthfar, value, nameof(DepthFarPlane));
        }

        static float sd_depthfar;
        [UMProperty(DefaultValue = 1.0f, DisplayName = "  Weight", Category = "DepthMap")]
        [ValidationRange(0, 2)]
        public static float ExtraControlnetWeight0
        {
            get => sd_controlweight0;
            set => obj.SetField(ref sd_controlweight0, value, nameof(ExtraControlnetWeight0));
        }

        static float sd_controlweight0;
        /// <summary>
        /// The mode strings must be compared verbatim, since any code matching them depends on this
        /// exact spelling and casing. The same three-value set repeats for slots 1 and 2.
        /// </summary>
        [UMProperty(DefaultValue = "Balanced", DisplayName = "  Mode", Category = "DepthMap")]
        [ValidationSet("Balanced", "My prompt is more important", "ControlnNet is more important")]
        public static string ExtraControlnetMode0
        {
            get => sd_controlmode0;

            set => obj.SetField(ref sd_controlmode0, value, nameof(ExtraControlnetMode0));
        }

        static string sd_controlmode0;
        /// <summary>
        /// Enables the scene map as the image-to-image input; CustomInput and CustomTexture below
        /// are related options under the Img2Img categories.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Use SceneMap (Img2Img)", Category = "AI")]
        public static bool Img2Img
        {
            get => sd_img2img;

            set => obj.SetField(ref sd_img2img, value, nameof(Img2Img));
        }

        static bool sd_img2img;
        [UMProperty(DefaultValue = false, DisplayName = "  Use Custom Texture For Input", Category = "Img2Img")]
        public static bool CustomInput
        {
            get => sd_custominput;

            set => obj.SetField(ref sd_custominput, value, nameof(CustomInput));
        }

        static bool sd_custominput;
        /// <summary>
        /// No DefaultValue, so this Texture2D reference stays null until assigned. Readers must
        /// handle a missing texture.
        /// </summary>
        [UMProperty(DisplayName = "    Custom Texture", Category = "Img2ImgCustomTexture")]
        public static Texture2D CustomTexture
        {
            get => sd_customtexture;

            set => obj.SetField(ref sd_customtexture, value, nameof(CustomTexture));
        }

        static Texture2D sd_customtexture;
        /// <summary>
        /// Separate flag from Img2Img, though both display names mention Img2Img; neither setter
        /// changes the other.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Use Inpainting (Img2Img)", Category = "AI")]
        public static bool UseInpainting
        {
            get => sd_inpaint;
            set => obj.SetField(ref sd_inpaint, value, nameof(UseInpainting));
        }

        static bool sd_inpaint;

        [UMProperty(DefaultValue = 0.4f, DisplayName = "  Denoising strength", Category = "Img2Img")]
        [ValidationRange(0f, 1f)]
        public static float Denoising
        {
            get => sd_denoising;

            set => obj.SetField(ref sd_denoising, value, nameof(Denoising));
        }

        static float sd_denoising;
        /// <summary>
        /// Five allowed strings, with "none" also serving as the default. Like the other sets, the
        /// values are only listed here and not checked in the setter.
        /// </summary>
        [UMProperty(DefaultValue = "none", DisplayName = "  Layer as Inpaint Mask", Category = "Img2Img")]
        [ValidationSet("none", "Fill", "Original", "LatentNoise", "LatentNothing")]
        public static string InpaintMaskedContent
        {
            get => sd_maskedcontent;

            set => obj.SetField(ref sd_maskedcontent, value, nameof(InpaintMaskedContent));
        }

        static string sd_maskedcontent;
        [UMProperty(DefaultValue = "none", DisplayName = "Extra Control Net1", Category = "AI")]
        [GenAIControlnetModuleValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string UseExtraControlnet1
        {
            get
            {
                // Same null fallback as ControlnetModel. An unset slot reads as "none", matching
                // the attribute default.
                return sd_controlnet1 != null ? sd_controlnet1 : "none";

            }
            set => obj.SetField(ref sd_controlnet1, value, nameof(UseExtraControlnet1));
        }

        static string sd_controlnet1;
        /// <summary>
        /// Unlike ControlnetModel, this getter has no null fallback. It returns null until a value
        /// is set, despite the DefaultValue in the attribute.
        /// </summary>
        [UMProperty(DefaultValue = "control_sd15_canny [fef5e48e]", DisplayName = "  Controlnet Model", Category = "UseExtraControlnetModel1")]
        [GenAIControlnetModelValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string ExtraControlnetModel1
        {
            get => sd_controlmodel1;
            set => obj.SetField(ref sd_controlmodel1, value, nameof(ExtraControlnetModel1));
        }

        static string sd_controlmodel1;

        [UMProperty(DefaultValue = 1.0f, DisplayName = "  Weight", Category = "UseExtraControlnet1")]
        [ValidationRange(0, 2)]
        public static float ExtraControlnetWeight1
        {
            get => sd_controlweight1;

            set => obj.SetField(ref sd_controlweight1, value, nameof(ExtraControlnetWeight1));
        }

        static float sd_controlweight1;
        /// <summary>
        /// Style fidelity is kept per slot, here for slot 1, with the same 0–1 range as slot 2.
        /// </summary>
        [UMProperty(DefaultValue = 0.5f, DisplayName = "  Style Fidelity", Category = "UseExtraControlnetStyleFidelity1")]
        [ValidationRange(0, 1)]
        public static float ExtraControlnetStyleFidelity1
        {
            get => sd_controlstylefidelity1;

            set => obj.SetField(ref sd_controlstylefidelity1, value, nameof(ExtraControlnetStyleFidelity1));
        }

        static float sd_controlstylefidelity1;
        /// <summary>
        /// Low and high thresholds are independent properties. Nothing here keeps low ≤ high,
        /// unlike the min/max pairs above.
        /// </summary>
        [UMProperty(DefaultValue = 100, DisplayName = "  Canny Low Threshold", Category = "UseExtraControlnetCanny1")]
        [ValidationRange(1, 255)]
        public static int ExtraControlnetCannyLowThreshold1
        {
            get => sd_controlcannylowthreshold1;

            set => obj.SetField(ref sd_controlcannylowthreshold1, value, nameof(ExtraControlnetCannyLowThreshold1));
        }

        static int sd_controlcannylowthreshold1;
        [UMProperty(DefaultValue = 200, DisplayName = "  Canny High Threshold", Category = "UseExtraControlnetCanny1")]
        [ValidationRange(1, 255)]
        public static int ExtraControlnetCannyHighThreshold1
        {
            get => sd_controlcannyhighthreshold1;

            set => obj.SetField(ref sd_controlcannyhighthreshold1, value, nameof(ExtraControlnetCannyHighThreshold1));
        }

        static int sd_controlcannyhighthreshold1;
        [UMProperty(DefaultValue = "Balanced", DisplayName = "  Mode", Category = "UseExtraControlnet1")]
        [ValidationSet("Balanced", "My prompt is more important", "ControlnNet is more important")]
        public static string ExtraControlnetMode1
        {
            get => sd_controlmode1;

            set => obj.SetField(ref sd_controlmode1, value, nameof(ExtraControlnetMode1));
        }

        static string sd_controlmode1;
        /// <summary>
        /// Returns true when the name is null or contains "reference" anywhere, and false
        /// otherwise. Examples: null gives true, "reference_only" gives true, "canny" gives false.
        /// String.IndexOf(string) uses the current culture's comparison, and a match at index 0
        /// still counts as found.
        /// </summary>
        public static bool IsModelFree(string controlnet)
        {
            if (controlnet != null && controlnet.IndexOf("reference") == -1)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Chooses the source image for slot 1. When "CustomTexture" is picked, ExtraControlnetTex1
        /// is the matching texture field.
        /// </summary>
        [UMProperty(DefaultValue = "SceneMap", DisplayName = "  Input", Category = "UseExtraControlnet1")]
        [ValidationSet("SceneMap", "SceneMap_NoAlbedo", "DepthMap", "CustomTexture")]
        public static string ExtraControlnetInput1
        {
            get => sd_controlinput1;

            set => obj.SetField(ref sd_controlinput1, value, nameof(ExtraControlnetInput1));
        }

        static string sd_controlinput1;
        /// <summary>
        /// No DefaultValue, so this reference stays null until assigned.
        /// </summary>
        [UMProperty(DisplayName = "  Custom Texture", Category = "UseExtraControlnetCustomTexture1")]
        public static Texture2D ExtraControlnetTex1
        {
            get => sd_controlinputtex1;
            set => obj.SetField(ref sd_controlinputtex1, value, nameof(ExtraControlnetTex1));
        }

        static Texture2D sd_controlinputtex1;
        /// <summary>
        /// Its Category is "UseExtraControlnet1", the same as slot 1's weight, mode and input, so
        /// the second slot's selector is grouped with the first slot's settings.
        /// </summary>
        [UMProperty(DefaultValue = "none", DisplayName = "Extra Control Net2", Category = "UseExtraControlnet1")]
        [GenAIControlnetModuleValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string UseExtraControlnet2
        {
            get
            {
                // Null reads as "none", the same fallback rule as slot 1.
                return sd_controlnet2 != null ? sd_controlnet2 : "none";
            }
            set => obj.SetField(ref sd_controlnet2, value, nameof(UseExtraControlnet2));
        }

        static string sd_controlnet2;
        [UMProperty(DefaultValue = "control_sd15_canny [fef5e48e]", DisplayName = "  Controlnet Model", Category = "UseExtraControlnetModel2")]
        [GenAIControlnetModelValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string ExtraControlnetModel2
        {
            // No null fallback here either, so this property reads null until it is first set.
            get => sd_controlmodel2;
            set => obj.SetField(ref sd_controlmodel2, value, nameof(ExtraControlnetModel2));
        }

        static string sd_controlmodel2;

        [UMProperty(DefaultValue = 1.0f, DisplayName = "  Weight", Category = "UseExtraControlnet2")]
        [ValidationRange(0, 2)]
        public static float ExtraControlnetWeight2
        {
            get => sd_controlweight2;

            set => obj.SetField(ref sd_controlweight2, value, nameof(ExtraControlnetWeight2));
        }

        static float sd_controlweight2;
        [UMProperty(DefaultValue = 0.5f, DisplayName = "  Style Fidelity", Category = "UseExtraControlnetStyleFidelity2")]
        [ValidationRange(0, 1)]
        public static float ExtraControlnetStyleFidelity2
        {
            get => sd_controlstylefidelity2;

            set => obj.SetField(ref sd_controlstylefidelity2, value, nameof(ExtraControlnetStyleFidelity2));
        }

        static float sd_controlstylefidelity2;
        [UMProperty(DefaultValue = 100, DisplayName = "  Canny Low Threshold", Category = "UseExtraControlnetCanny2")]
        [ValidationRange(1, 255)]
        public static int ExtraControlnetCannyLowThreshold2
        {
            get => sd_controlcannylowthreshold2;

            set => obj.SetField(ref sd_controlcannylowthreshold2, value, nameof(ExtraControlnetCannyLowThreshold2));
        }

        static int sd_controlcannylowthreshold2;
        /// <summary>
        /// As in slot 1, nothing links this high threshold to ExtraControlnetCannyLowThreshold2.
        /// </summary>
        [UMProperty(DefaultValue = 200, DisplayName = "  Canny High Threshold", Category = "UseExtraControlnetCanny2")]
        [ValidationRange(1, 255)]
        public static int ExtraControlnetCannyHighThreshold2
        {
            get => sd_controlcannyhighthreshold2;

            set => obj.SetField(ref sd_controlcannyhighthreshold2, value, nameof(ExtraControlnetCannyHighThreshold2));
        }

        static int sd_controlcannyhighthreshold2;
        [UMProperty(DefaultValue = "Balanced", DisplayName = "  Mode", Category = "UseExtraControlnet2")]
        [ValidationSet("Balanced", "My prompt is more important", "ControlnNet is more important")]
        public static string ExtraControlnetMode2
        {
            get => sd_controlmode2;

            set => obj.SetField(ref sd_controlmode2, value, nameof(ExtraControlnetMode2));
        }

        static string sd_controlmode2;
        [UMProperty(DefaultValue = "SceneMap", DisplayName = "  Input", Category = "UseExtraControlnet2")]
        [ValidationSet("SceneMap", "SceneMap_NoAlbedo", "DepthMap", "CustomTexture")]
        public static string ExtraControlnetInput2
        {
            get => sd_controlinput2;

            set => obj.SetField(ref sd_controlinput2, value, nameof(ExtraControlnetInput2));
        }

        static string sd_controlinput2;
        [UMProperty(DisplayName = "  Custom Texture", Category = "UseExtraControlnetCustomTexture2")]
        public static Texture2D ExtraControlnetTex2
        {
            get => sd_controlinputtex2;
            set => obj.SetField(ref sd_controlinputtex2, value, nameof(ExtraControlnetTex2));
        }

        static Texture2D sd_controlinputtex2;

        /// <summary>
        /// Master flag for the "Hires" group. Upscaler, UpscaleBy, UpscalerDenoisingStrength and
        /// HiresSteps are stored regardless of its value.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Hires.fix", Category = "Txt2Img")]
        public static bool HiresFix
        {
            get => sd_hires;

            set => obj.SetField(ref sd_hires, value, nameof(HiresFix));
        }

        static bool sd_hires;

        [UMProperty(DefaultValue = "ESRGAN_4x", DisplayName = "  Upscaler", Category = "Hires")]
        [GenAIUpscalerValidationSet]
        [UMPropertyEditor("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.ObjectEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")]
        public static string Upscaler
        {
            get => sd_upscaler;

            set => obj.SetField(ref sd_upscaler, value, nameof(Upscaler));
        }

        static string sd_upscaler;
        /// <summary>
        /// A float factor limited by metadata to 1–5. The default 2.0 comes from the attribute.
        /// </summary>
        [UMProperty(DefaultValue = 2.0f, DisplayName = "  Upscale by", Category = "Hires")]
        [ValidationRange(1, 5)]
        public static float UpscaleBy
        {
            get => sd_upscale;
            set => obj.SetField(ref sd_upscale, value, nameof(UpscaleBy));
        }

        static float sd_upscale;
        [UMProperty(DefaultValue = 0.3f, DisplayName = "  Denoising Strength", Category = "Hires")]
        [ValidationRange(0, 1)]
        public static float UpscalerDenoisingStrength
        {
            get => sd_upscaler_denoise_strength;
            set => obj.SetField(ref sd_upscaler_denoise_strength, value, nameof(UpscalerDenoisingStrength));
        }
        static float sd_upscaler_denoise_strength;
        /// <summary>
        /// The range allows 0, while the default is 1. Both are only attribute metadata.
        /// </summary>
        [UMProperty(DefaultValue = 1, DisplayName = "  Hires steps", Category = "Hires")]
        [ValidationRange(0, 150)]
        public static int HiresSteps
        {
            get => sd_hires_steps;

            set => obj.SetField(ref sd_hires_steps, value, nameof(HiresSteps));
        }

        static int sd_hires_steps;
        /// <summary>
        /// Integer percent in 0–100. ActualOpacity multiplies by 0.01, so 100 maps to 1.0 when pen
        /// opacity is off.
        /// </summary>
        [UMProperty(DefaultValue = 100, DisplayName = "Opacity", Category = "BrushPaint")]
        [ValidationRange(0, 100)]
        public static int Opacity
        {
            get => opacity;

            set => obj.SetField(ref opacity, value, nameof(Opacity));
        }

        static int opacity;
        /// <summary>
        /// No DefaultValue, so the field starts at 0 unless assigned.
        /// </summary>
        [UMProperty(DisplayName = "Hardness", Category = "BrushPaint")]
        [ValidationRange(0, 100)]
        public static int Hardness
        {
            get => hardness;

            set => obj.SetField(ref hardness, value, nameof(Hardness));
        }

        static int hardness;
        /// <summary>
        /// The lower bound is 0.1 rather than 0 in the metadata, while the setter accepts any
        /// float.
        /// </summary>
        [UMProperty(DisplayName = "Spacing", DefaultValue = 0.4f, Category = "BrushPaint")]
        [ValidationRange(0.1f, 4f)]
        public static float Spacing
        {
            get => spacing;

            set => obj.SetField(ref spacing, value, nameof(Spacing));
        }

        static float spacing;
        [UMProperty(DisplayName = "Jittering", Category = "BrushPaint")]
        [ValidationRange(0, 100)]
        public static int Jittering
        {
            get => jittering;

            set => obj.SetField(ref jittering, value, nameof(Jittering));
        }

        static int jittering;
        /// <summary>
        /// Browsable(false) from System.ComponentModel hides the property from standard property
        /// browsers. It still goes through SetField like the others.
        /// </summary>
        [UMProperty(DefaultValue = false)]
        [Browsable(false)]
        public static bool PenPropertyVisible
        {
            get => penPropertyVisible;

            set => obj.SetField(ref penPropertyVisible, value, nameof(PenPropertyVisible));
        }

        static bool penPropertyVisible;
        /// <summary>
        /// Hidden in the same way as PenPropertyVisible. It holds pen connection state rather than
        /// a user choice.
        /// </summary>
        [UMProperty(DefaultValue = false)]
        [Browsable(false)]
        public static bool PenConnected
        {
            get => penConnected;

            set => obj.SetField(ref penConnected, value, nameof(PenConnected));
        }

        static bool penConnected;
        /// <summary>
        /// Has no UMProperty attribute but still writes through SetField. ActualOpacity multiplies
        /// this value by Opacity when EnableOpacity is true, so a pressure of 0 pushes the result
        /// down to the MinOpacity bound.
        /// </summary>
        public static float PenPressure
        {
            get => penPressure;
            set => obj.SetField(ref penPressure, value, nameof(PenPressure));
        }

        static float penPressure;
        /// <summary>
        /// Range 0–1 with an extra editor attribute. Nothing in this class ties MaskValue to
        /// EraseMode.
        /// </summary>
        [UMProperty(DisplayName = "Mask Value", DefaultValue = 1f, Category = "Mask")]
        [ValidationRange(0, 1)]
        [ColorIntensityEditor]
        public static float MaskValue
        {
            get => maskValue;
            set => obj.SetField(ref maskValue, value, nameof(MaskValue));
        }

        static float maskValue;
        /// <summary>
        /// A bare UMProperty with no default, range or category, so the field starts at 0.
        /// </summary>
        [UMProperty]
        public static float BrushRotation
        {
            get => brushRotation;
            set => obj.SetField(ref brushRotation, value, nameof(BrushRotation));
        }

        static float brushRotation;
        /// <summary>
        /// The enum field starts at BrushShape's zero value until assigned.
        /// </summary>
        [UMProperty(Category = "BrushPaint")]
        public static BrushShape BrushShape
        {
            get => brushShape;
            set => obj.SetField(ref brushShape, value, nameof(BrushShape));
        }

        static BrushShape brushShape;
        /// <summary>
        /// Same pattern as BrushShape. Without a DefaultValue, the field begins at the enum's zero
        /// value.
        /// </summary>
        [UMProperty(Category = "Sticker")]
        public static ProjectionType ProjectionType
        {
            get => projectionType;
            set => obj.SetField(ref projectionType, value, nameof(ProjectionType));
        }

        static ProjectionType projectionType;

        /// <summary>
        /// These three auto-properties skip obj.SetField entirely. Changes to them go through no
        /// PropertiesObject logic.
        /// </summary>
        public static string SelectedChannel { get; set; }
        public static string LayerFilter { get; set; }
        public static bool IsSolo { get; set; }

        /// <summary>
        /// A static event, so handlers stay attached for the lifetime of the type unless removed.
        /// </summary>
        public static event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with a null sender, since a static class has no instance.
        /// Handlers must identify the change by PropertyName alone.
        /// </summary>
        private static void InvokePropertyChangedEvent(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Public, mutable static fields. Any code can replace a collection or edit it, and
        /// ObservableCollection raises CollectionChanged on each add, remove or clear. They start
        /// empty and are filled elsewhere.
        /// </summary>
        public static ObservableCollection<string> Samplers = new ObservableCollection<string>();

        public static ObservableCollection<string> Models = new ObservableCollection<string>();

        public static ObservableCollection<string> ControlnetModelList = new ObservableCollection<string>();

        public static ObservableCollection<string> ControlnetModulelList = new ObservableCollection<string>();

        public static ObservableCollection<string> UpscalerList = new ObservableCollection<string>();

        /// <summary>
        /// The default "Assets/" comes only from the attribute. The field starts null until that
        /// default is applied or a path is set.
        /// </summary>
        [UMProperty(DefaultValue = "Assets/")]
        public static string RecentExportPath
        {
            get => sd_recent_export_path;
            set => obj.SetField(ref sd_recent_export_path, value, nameof(RecentExportPath));
        }
        static string sd_recent_export_path;
    }
}
