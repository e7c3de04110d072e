/*
 * Holds the settings of one texture paint channel: format, shader property, channel mask and
 * background color. Each setter writes through a PropertiesObject, which raises PropertyChanged
 * through InvokePropertyChangedEvent. Static helpers give the default format for a channel name.
 * ShaderVariables reads the owning TexturePaintData's material and channels to list the texture
 * property names available.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.Loggings;
using MessagePack;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [UMPropertyGroup]
    public class TexturePaintChannel : INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor and hooked to InvokePropertyChangedEvent, so every SetField
        /// change reaches PropertyChanged subscribers.
        /// </summary>
        private readonly PropertiesObject obj;

        /// <summary>
        /// These public fields are the storage behind the properties. Writing a field directly
        /// changes the value without raising PropertyChanged.
        /// </summary>
        public string name = string.Empty;
        public ChannelFormat channelFormat = ChannelFormat.RGB8;
        public Texture png;
        public string shaderval = "_MainTex";
        public ChannelMask channelmask = ChannelMask.RGB;

        [SerializeField]
        private Color backgroundColor;

        public TexturePaintChannel()
        {
            obj = new PropertiesObject(this);
            obj.PropertyChanged += InvokePropertyChangedEvent;
        }

        [UMProperty(DisplayName = "Format", DefaultValue = ChannelFormat.RGB8)]
        [UMMetadata("originalString", true)]
        public ChannelFormat ChannelFormat
        {
            get { return channelFormat; }
            set
            {
                obj.SetField(ref channelFormat, value, "ChannelFormat");
            }
        }

        [UMProperty(DefaultValue = "_MainTex")]
        [ShaderValidationSet]
        public string ShaderVariable
        {
            get { return shaderval; }
            set
            {
                obj.SetField(ref shaderval, value, "ShaderVariable");
            }
        }

        [UMProperty(DisplayName = "Channel", DefaultValue = ChannelMask.RGB)]
        [UMMetadata("originalString", true)]
        public ChannelMask ChannelMask
        {
            get { return channelmask; }
            set
            {
                obj.SetField(ref channelmask, value, "ChannelMask");
            }
        }

        [UMProperty(Category = "ColorChannel")]
        public Color BackgroundColor
        {
            get { return backgroundColor; }
            set
            {
                obj.SetField(ref backgroundColor, value, "BackgroundColor");
            }
        }

        /// <summary>
        /// This is a greyscale view of the same background color. Reading returns only the red
        /// component, and writing stores (v, v, v) with Unity's default alpha of 1.
        /// </summary>
        [UMProperty(Category = "AlphaChannel")]
        [ValidationRange(0, 1)]
        [ColorIntensityEditor]
        [DependencyProperty("BackgroundColor")]
        public float BackgroundValue
        {
            get { return backgroundColor.r; }
            set
            {
                // Reports the change as BackgroundColor, so listeners of either property see one
                // change name.
                obj.SetField(ref backgroundColor, new Color(value, value, value), "BackgroundColor");
            }
        }

        /// <summary>
        /// Only L8 maps to R8. Every other channel format, including sRGB8, gives RGB24, so this
        /// getter never returns RGBA32.
        /// </summary>
        public PixelFormat format
        {
            get
            {
                if (channelFormat == ChannelFormat.L8)
                {
                    return PixelFormat.R8;
                }

                // RGB8 or sRGB8 etc ...
                return PixelFormat.RGB24;
            }
        }

        /// <summary>
        /// Maps a channel name to a default format. For example, "Albedo" gives sRGB8, "Normal"
        /// gives RGB8, and any other name, such as "Roughness", gives L8.
        /// </summary>
        public static ChannelFormat DefaultChannel(string channel)
        {
            if (channel == "Albedo" || channel == "Emission")
            {
                return ChannelFormat.sRGB8;
            }
            else if (channel == "Normal")
            {
                return ChannelFormat.RGB8;
            }
            return ChannelFormat.L8;
        }

        /// <summary>
        /// True only for the names that DefaultChannel does not map to L8: Albedo, Emission and
        /// Normal.
        /// </summary>
        public static bool IsColorChannel(string channel)
        {
            return DefaultChannel(channel) != ChannelFormat.L8;
        }

        public enum PixelFormat : int
        {
            RGB24,
            RGBA32,
            R8,
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Relies on PaintData being assigned. The material's texture properties come first, then
        /// any channel variable not yet in the list, so the result holds no name added twice by
        /// channels.
        /// </summary>
        internal string[] ShaderVariables
        {
            get
            {
                List<string> varlist = new List<string>();
                Material m = PaintData.Material;
                if (m != null)
                {
                    varlist.AddRange(m.GetTexturePropertyNames());
                }

                TexturePaintChannelCollection cols = PaintData.Channels;
                for (int i = 0; i < cols.Count; i++)
                {
                    TexturePaintChannel ch = cols[i];
                    if (varlist.IndexOf(ch.ShaderVariable) == -1)
                        varlist.Add(ch.ShaderVariable);
                }
                return varlist.ToArray();
            }
        }

        [field: SerializeField]
        internal TexturePaintData PaintData { get; set; }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
            => PropertyChanged?.Invoke(this, e);

        protected void InvokePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [OnPropertyChanging("BackgroundColor")]
        void OnBackgroundColorPropertyChanging()
        {

        }
    }
}
