/*
 * Static, editor-wide preferences for creating editable meshes: auto-unwrap, mesh colliders,
 * vertex merging, static flags, grid snap, placement under the root, white-box mode and where data
 * is saved. Each setting is a static field behind a property whose setter goes through one
 * PropertiesObject, built in the static constructor. That object's change notices are forwarded to
 * the static PropertyChanged event with a null sender. Turning WhiteBoxMode on or off applies a
 * preset to several other settings here and in LightmapSettings.
 */
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// 툴의 상태를 설정할 수 있습니다.
    /// </summary>
    [UMPropertyGroup("CyneZa", Category = "Editable Mesh")]
    [UMSettings]
    [Priority(10)]
    public static class EditableMeshSettings
    {
        /// <summary>
        /// Built for the type itself in the static constructor, which runs before any setter can
        /// use it.
        /// </summary>
        private static readonly PropertiesObject obj;

        static EditableMeshSettings()
        {
            obj = new PropertiesObject(typeof(EditableMeshSettings));
            obj.PropertyChanged += InvokePropertyChangedEvent;
        }

        private static bool autoUnwrapShape = true;
        [UMProperty(DefaultValue = true, OtherKey = "CyneZa.Ed Mesh.AutoUnwrapShape")]
        [AffectsSceneView]
        public static bool AutoUnwrapShape
        {
            get => autoUnwrapShape;
            // The three scene-view settings pass an extra true to SetField; the others use the
            // shorter overload.
            set => obj.SetField(ref autoUnwrapShape, value, nameof(AutoUnwrapShape), true);
        }

        private static bool autoGenerateMeshCollider = false;
        [UMProperty(DefaultValue = false, OtherKey = "CyneZa.Ed Mesh.AutoGenerateMeshCollider")]
        [AffectsSceneView]
        public static bool AutoGenerateMeshCollider
        {
            get => autoGenerateMeshCollider;
            set => obj.SetField(ref autoGenerateMeshCollider, value, nameof(AutoGenerateMeshCollider), true);
        }

        private static bool umodelerizeMergeVertices = true;
        [UMProperty(DefaultValue = true, OtherKey = "CyneZa.Ed Mesh.UModelerizeMergeVertices")]
        [AffectsSceneView]
        public static bool UModelerizeMergeVertices
        {
            get => umodelerizeMergeVertices;
            set => obj.SetField(ref umodelerizeMergeVertices, value, nameof(UModelerizeMergeVertices), true);
        }

        private static bool createAsStaticObject = false;
        [UMProperty(DefaultValue = false, OtherKey = "CyneZa.Ed Mesh.CreateAsStaticObject")]
        public static bool CreateAsStaticObject
        {
            get => createAsStaticObject;
            set => obj.SetField(ref createAsStaticObject, value, nameof(CreateAsStaticObject));
        }

        /// <summary>
        /// ~0 sets every bit, so all static flags start out on, including bits the enum below does
        /// not name.
        /// </summary>
        private static StaticEditorFlags staticOption = (StaticEditorFlags)~0;
        [UMProperty(DefaultValue = (StaticEditorFlags)~0, OtherKey = "CyneZa.Ed Mesh.StaticOption")]
        public static StaticEditorFlags StaticOption
        {
            get => staticOption;
            set => obj.SetField(ref staticOption, value, nameof(StaticOption));
        }

        private static bool alwaysEnableGridSnap = false;
        [UMProperty(DefaultValue = false, OtherKey = "CyneZa.Ed Mesh.AlwaysEnableGridSnap")]
        public static bool AlwaysEnableGridSnap
        {
            get => alwaysEnableGridSnap;
            set => obj.SetField(ref alwaysEnableGridSnap, value, nameof(AlwaysEnableGridSnap));
        }

        private static bool createUnderRoot = false;
        [UMProperty(DefaultValue = false, OtherKey = "CyneZa.Ed Mesh.CreateUnderRoot")]
        public static bool CreateUnderRoot
        {
            get => createUnderRoot;
            set => obj.SetField(ref createUnderRoot, value, nameof(CreateUnderRoot));
        }

        private static bool whiteBoxMode = false;
        [UMProperty(DefaultValue = false, OtherKey = "CyneZa.Ed Mesh.WhiteBoxMode")]
        public static bool WhiteBoxMode
        {
            get => whiteBoxMode;
            set => obj.SetField(ref whiteBoxMode, value, nameof(WhiteBoxMode));
        }

        private static bool sceneSaveAsset = false;
        /// <summary>
        /// Unlike the other settings here, it sets a display name and no OtherKey.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Save data in the scene folder")]
        public static bool SceneSaveAsset
        {
            get => sceneSaveAsset;
            set => obj.SetField(ref sceneSaveAsset, value, nameof(SceneSaveAsset));
        }

        private static bool useCpuForMouseActions = false;
        /// <summary>
        /// Hidden from property browsers, though it can still be read and set in code.
        /// </summary>
        [UMProperty(DefaultValue = false, DisplayName = "Use CPU for mouse actions (Beta)")]
        [Browsable(false)]
        public static bool UseCpuForMouseActions
        {
            get => useCpuForMouseActions;
            set => obj.SetField(ref useCpuForMouseActions, value, nameof(UseCpuForMouseActions));
        }

        #region 설정 의존성
        /// <summary>
        /// Enabling turns on colliders, grid snap, static creation, creation under the root and
        /// lightmap UV generation, and turns off auto-unwrap. Disabling reverses each of these, so
        /// values set by hand are overwritten either way.
        /// </summary>
        [OnPropertyChanged(nameof(WhiteBoxMode), SupressWarning = true)]
        public static void ToggleWhiteBoxMode(bool enable)
        {
            AutoGenerateMeshCollider = enable;
            AlwaysEnableGridSnap = enable;
            CreateAsStaticObject = enable;
            CreateUnderRoot = enable;
            AutoUnwrapShape = enable == false;
            LightmapSettings.AutoGenerateLightmapUV = enable;
        }

        private static void BuildBVH()
        {
            _ = UseCpuForMouseActions;
        }
        #endregion

        #region INotifyPropertyChanged
        public static event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The sender is null because the class is static and has no instance to report.
        /// </summary>
        private static void InvokePropertyChangedEvent(string propertyName)
        {
            PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// A bit set, so options combine with |: OccluderStatic | BatchingStatic gives 6.
        /// </summary>
        [System.Flags]
        public enum StaticEditorFlags
        {
            ContributeGI = 1,
            LightmapStatic = 1,
            OccluderStatic = 2,
            BatchingStatic = 4,
            NavigationStatic = 8,
            OccludeeStatic = 16,
            OffMeshLinkGeneration = 32,
            ReflectionProbeStatic = 64
        }
    }
}
