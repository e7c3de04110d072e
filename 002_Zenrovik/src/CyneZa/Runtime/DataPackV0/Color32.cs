/*
 * Packs a color as four bytes for MessagePack and converts it implicitly to and from Unity's float
 * Color and byte Color32.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;
using static UnityEngine.Mathf;

namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    [MessagePackObject(false)]
    public struct Color32
    {
        [Key(0)]
        public byte r;
        [Key(1)]
        public byte g;
        [Key(2)]
        public byte b;
        [Key(3)]
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        /// <summary>
        /// Clamps each channel to 0..1, scales it by 255 and rounds. For example, 0.5 gives 127.5,
        /// which Mathf.Round takes to the even 128, and -0.3 gives 0, so going from float to byte
        /// loses precision.
        /// </summary>
        public static implicit operator Color32(Color c)
        {
            return new Color32(
                (byte)Round(Clamp01(c.r) * 255),
                (byte)Round(Clamp01(c.g) * 255),
                (byte)Round(Clamp01(c.b) * 255),
                (byte)Round(Clamp01(c.a) * 255));
        }

        /// <summary>
        /// Divides by 255 in float math, so a stored 128 returns as about 0.502 rather than the
        /// original 0.5.
        /// </summary>
        public static implicit operator Color(Color32 c)
        {
            return new Color(
                ((float)c.r) / 255,
                ((float)c.g) / 255,
                ((float)c.b) / 255,
                ((float)c.a) / 255);
        }

        public static implicit operator Color32(UnityEngine.Color32 c)
        {
            return new Color32(c.r, c.g, c.b, c.a);
        }

        public static implicit operator UnityEngine.Color32(Color32 c)
        {
            return new UnityEngine.Color32(c.r, c.g, c.b, c.a);
        }
    }
}
