/*
 * A pair of colours, one for the dark theme and one for the light; it stands for the one that
 * RenderTheme currently selects.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    public struct ThemeColor : IEquatable<ThemeColor>
    {
        public ThemeColor(Color dark, Color light)
        {
            this.Dark = dark;
            this.Light = light;
        }

        /// <summary>
        /// Two opaque colours given as (red, green, blue) from 0 to 255.
        /// </summary>
        public ThemeColor((int r, int g, int b) dark, (int r, int g, int b) light)
            : this(Color.FromArgb(255, (byte)dark.r, (byte)dark.g, (byte)dark.b), Color.FromArgb(255, (byte)light.r, (byte)light.g, (byte)light.b))
        {
        }

        /// <summary>
        /// Two colours given as (alpha, red, green, blue) from 0 to 1.
        /// </summary>
        public ThemeColor((float a, float r, float g, float b) dark, (float a, float r, float g, float b) light)
            : this(Color.FromScArgb(dark.a, dark.r, dark.g, dark.b), Color.FromScArgb(light.a, light.r, light.g, light.b))
        {
        }

        public Color Dark { get; }

        public Color Light { get; }

        public bool Equals(ThemeColor other)
        {
            return this.Dark == other.Dark && this.Light == other.Light;
        }

        public override bool Equals(object obj)
        {
            return obj is ThemeColor other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Dark, this.Light);
        }

        public static implicit operator Color(ThemeColor themeColor)
        {
            return RenderTheme.IsDark ? themeColor.Dark : themeColor.Light;
        }
    }
}
