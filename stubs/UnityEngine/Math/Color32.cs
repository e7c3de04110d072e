/* Stand-in for Unity's Color32: an RGBA colour of bytes, convertible to and from Color. */
using System;
using MessagePack;

namespace UnityEngine
{
    /// <summary>
    /// Converting from Color clamps each channel to 0-1 and rounds it times 255, so 0.5 gives 128
    /// and 1.2 gives 255.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public struct Color32 : IEquatable<Color32>
    {
        [Key(0)] public byte r;
        [Key(1)] public byte g;
        [Key(2)] public byte b;
        [Key(3)] public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c) => new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);

        private static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        public bool Equals(Color32 other) => r == other.r && g == other.g && b == other.b && a == other.a;
        public override bool Equals(object other) => other is Color32 c && Equals(c);
        public override int GetHashCode() => (r << 24) | (g << 16) | (b << 8) | a;

        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }
}
