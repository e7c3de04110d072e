/*
 * Exposes lightmap UV unwrap parameters as process-wide static properties whose attributes carry
 * defaults, display names and allowed ranges. Each setter hands its backing field by reference,
 * the new value and the property name to one shared PropertiesObject built over this type. That
 * object's own change notification is relayed out as the static PropertyChanged event, so
 * subscribers hear about every property through one event and must tell them apart by
 * PropertyName.
 */
using System.ComponentModel;
using System;
using Zenrovik.UModeler.Extensions;
using Zenrovik.UModeler.Models;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;
using Object = UnityEngine.Object;
using BindingFlags = System.Reflection.BindingFlags;

namespace Zenrovik.CyneZa.Runtime
{
    [UMPropertyGroup("CyneZa", Category = "Lightmap")]
    [UMSettings]
    [Priority(40)]
    public static class LightmapSettings
    {
        /// <summary>
        /// Single helper shared by every setter; it is built in the static constructor, which runs
        /// before any property can be set.
        /// </summary>
        private static readonly PropertiesObject obj;
        
        static LightmapSettings()
        {
            obj = new PropertiesObject(typeof(LightmapSettings));
            obj.PropertyChanged += new Action<string>(InvokePropertyChangedEvent);
        }
        
        #region PropertyChanged
        public static event PropertyChangedEventHandler PropertyChanged;
        
        static void InvokePropertyChangedEvent(string propertyName)
        {
            // Copying the delegate to a local first means an unsubscribe on another thread between
            // the null check and the call cannot make it null.
            var handler = PropertyChanged;
            
            // The sender is null because a static class has no instance to pass.
            handler?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }
        #endregion PropertyChanged

        private static bool autoGenerateLightmapUV;
        [UMProperty(DefaultValue = false)]
        public static bool AutoGenerateLightmapUV
        {
            get => autoGenerateLightmapUV;
            set => obj.SetField(ref autoGenerateLightmapUV, value, nameof(AutoGenerateLightmapUV));
        }

        /// <summary>
        /// Each field initializer repeats the DefaultValue in its attribute, so the two must be
        /// changed together or the starting value and the declared default disagree.
        /// </summary>
        private static float angleError = 0.08f;
        [UMProperty(DefaultValue = 0.08f, DisplayName = "UnwrapParam Angle Error")]
        [ValidationRange(0f, 1f)]
        public static float AngleError
        {
            get => angleError;
            set => obj.SetField(ref angleError, value, nameof(AngleError));
        }

        private static float areaError = 0.15f;
        [UMProperty(DefaultValue = 0.15f, DisplayName = "UnwrapParam Area Error")]
        [ValidationRange(0f, 1f)]
        public static float AreaError
        {
            get => areaError;
            set => obj.SetField(ref areaError, value, nameof(AreaError));
        }

        private static float hardAngle = 88f;
        [UMProperty(DefaultValue = 88f, DisplayName = "UnwrapParam Hard Angle Error")]
        [ValidationRange(0f, 180f)]
        public static float HardAngle
        {
            get => hardAngle;
            set => obj.SetField(ref hardAngle, value, nameof(HardAngle));
        }
        
        /// <summary>
        /// 4f / 1024f evaluates to 0.00390625, far below the 64 upper bound allowed by
        /// ValidationRange.
        /// </summary>
        private static float packMargin = 4f / 1024f;
        [UMProperty(DefaultValue = 4f / 1024f, DisplayName = "UnwrapParam Pack Margin Error")]
        [ValidationRange(0f, 64f)]
        public static float PackMargin
        {
            get => packMargin;
            set => obj.SetField(ref packMargin, value, nameof(PackMargin));
        }
    }
}
