/*
 * Channel format, channel mask and blend mode enums in the runtime namespace. Their values match
 * the DataPackV0 enums of the same names, and ChannelMask adds one combined member.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public enum ChannelFormat
    {
        sRGB8,
        RGB8,
        L8 = 10,
    }

    public enum ChannelMask
    {
        R = 1,
        G = 2,
        B = 4,
        A = 8,
        RG = R | G,
        RB = R | B,
        GB = G | B,
        RGB = R | G | B,
        /// <summary>
        /// All = 1 | 2 | 4 | 8 = 15, every channel.
        /// </summary>
        All = R | G | B | A,
    }

    public enum BlendType
    {
        Normal = 0,

        Darken = 10,
        Multiply = 11,
        ColorBurn = 12,
        LinearBurn = 13,

        Lighten = 20,
        Screen = 21,
        ColorDodge = 22,
        LinearDodge_Add = 23,

        Overlay = 30,
        SoftLight = 31,
        HardLight = 32,
        VividLight = 33,
        LinearLight = 34,
        PinLight = 35,

        Difference = 40,
        Exclusion = 41,
    }
}
