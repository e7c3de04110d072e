/*
 * A colour of the UI: alpha, red, green and blue from 0 to 1 (the "Sc" values), with byte views.
 * It converts to Unity's colour where a GUIStyle or a texture takes it.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    /// <summary>
    /// Two colours are equal only when all four float channels match exactly, so colours with the
    /// same bytes can still differ; for example FromScArgb(1, 0.5f, 0, 0) and FromArgb(255, 128, 0,
    /// 0) both show R as 128 but are not equal.
    /// </summary>
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// Every channel is 0, so ToString gives "#00000000"; this is not Colors.Transparent, whose
        /// red, green and blue are 1.
        /// </summary>
        public static readonly Color Empty = default(Color);

        /// <summary>
        /// Alpha comes first here, as in FromArgb and FromScArgb; values are stored without
        /// clamping.
        /// </summary>
        private Color(float a, float r, float g, float b)
        {
            this.ScA = a;
            this.ScR = r;
            this.ScG = g;
            this.ScB = b;
        }

        public float ScA { get; }

        public float ScR { get; }

        public float ScG { get; }

        public float ScB { get; }

        /// <summary>
        /// The byte views clamp and then round, and Math.Round rounds halves to even: ScA 0.5 gives
        /// 127.5, which becomes 128.
        /// </summary>
        public byte A => ToByte(this.ScA);

        public byte R => ToByte(this.ScR);

        public byte G => ToByte(this.ScG);

        public byte B => ToByte(this.ScB);

        /// <summary>
        /// Dividing by 255 lets the bytes survive a round trip: 128 becomes about 0.50196, and
        /// ToByte turns that back into 128.
        /// </summary>
        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color(a / 255f, r / 255f, g / 255f, b / 255f);
        }

        /// <summary>
        /// Values outside 0 to 1 are kept as given: 1.5 stays in ScR while R reports 255.
        /// </summary>
        public static Color FromScArgb(float a, float r, float g, float b)
        {
            return new Color(a, r, g, b);
        }

        public bool Equals(Color other)
        {
            return this.ScA == other.ScA && this.ScR == other.ScR && this.ScG == other.ScG && this.ScB == other.ScB;
        }

        public override bool Equals(object obj)
        {
            return obj is Color other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.ScA, this.ScR, this.ScG, this.ScB);
        }

        /// <summary>
        /// Alpha is written last, as in "#808080FF", although the factories take it first.
        /// </summary>
        public override string ToString()
        {
            return $"#{this.R:X2}{this.G:X2}{this.B:X2}{this.A:X2}";
        }

        public static bool operator ==(Color color1, Color color2)
        {
            return color1.Equals(color2);
        }

        public static bool operator !=(Color color1, Color color2)
        {
            return !color1.Equals(color2);
        }

        /// <summary>
        /// The channels are reordered to Unity's red, green, blue, alpha and passed on unclamped.
        /// </summary>
        public static implicit operator UnityEngine.Color(Color color)
        {
            return new UnityEngine.Color(color.ScR, color.ScG, color.ScB, color.ScA);
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }
}
