/*
 * The named colours of the web, and Transparent, to be found by name as ColorParser reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.UI.Data
{
    /// <summary>
    /// Each colour is a get-only static property set once from bytes, and a case-insensitive index
    /// over those properties serves lookups by name.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// The null check is needed because Dictionary.ContainsKey throws ArgumentNullException on
        /// a null key. Matching ignores case, so "red", "Red" and "RED" all return true. Only
        /// property names are keys: the methods Contains and Get are not found by GetProperties, so
        /// "Get" returns false.
        /// </summary>
        public static bool Contains(string name)
        {
            return name != null && colorsByName.ContainsKey(name);
        }

        /// <summary>
        /// An unknown name throws KeyNotFoundException and a null name throws
        /// ArgumentNullException, so callers test Contains first. Case is ignored, so Get("navy")
        /// returns the same value as the Navy property.
        /// </summary>
        public static Color Get(string name)
        {
            return colorsByName[name];
        }

        /// <summary>
        /// Alpha is 0 but red, green and blue are 255, so Transparent is not equal to Color.Empty.
        /// It prints as "#FFFFFF00" and becomes Unity's (1, 1, 1, 0).
        /// </summary>
        public static Color Transparent { get; } = Color.FromArgb(0, 255, 255, 255);
        public static Color AliceBlue { get; } = Color.FromArgb(255, 240, 248, 255);
        public static Color AntiqueWhite { get; } = Color.FromArgb(255, 250, 235, 215);
        /// <summary>
        /// Aqua and Cyan hold the same bytes, so they compare equal, yet each is its own key in the
        /// index. Turning a colour back into a name therefore has no single answer.
        /// </summary>
        public static Color Aqua { get; } = Color.FromArgb(255, 0, 255, 255);
        public static Color Aquamarine { get; } = Color.FromArgb(255, 127, 255, 212);
        public static Color Azure { get; } = Color.FromArgb(255, 240, 255, 255);
        public static Color Beige { get; } = Color.FromArgb(255, 245, 245, 220);
        public static Color Bisque { get; } = Color.FromArgb(255, 255, 228, 196);
        /// <summary>
        /// Black is fully opaque, so it differs from Color.Empty even though its red, green and
        /// blue are all 0.
        /// </summary>
        public static Color Black { get; } = Color.FromArgb(255, 0, 0, 0);
        public static Color BlanchedAlmond { get; } = Color.FromArgb(255, 255, 235, 205);
        public static Color Blue { get; } = Color.FromArgb(255, 0, 0, 255);
        public static Color BlueViolet { get; } = Color.FromArgb(255, 138, 43, 226);
        public static Color Brown { get; } = Color.FromArgb(255, 165, 42, 42);
        public static Color BurlyWood { get; } = Color.FromArgb(255, 222, 184, 135);
        public static Color CadetBlue { get; } = Color.FromArgb(255, 95, 158, 160);
        public static Color Chartreuse { get; } = Color.FromArgb(255, 127, 255, 0);
        public static Color Chocolate { get; } = Color.FromArgb(255, 210, 105, 30);
        public static Color Coral { get; } = Color.FromArgb(255, 255, 127, 80);
        public static Color CornflowerBlue { get; } = Color.FromArgb(255, 100, 149, 237);
        public static Color Cornsilk { get; } = Color.FromArgb(255, 255, 248, 220);
        public static Color Crimson { get; } = Color.FromArgb(255, 220, 20, 60);
        public static Color Cyan { get; } = Color.FromArgb(255, 0, 255, 255);
        public static Color DarkBlue { get; } = Color.FromArgb(255, 0, 0, 139);
        public static Color DarkCyan { get; } = Color.FromArgb(255, 0, 139, 139);
        public static Color DarkGoldenrod { get; } = Color.FromArgb(255, 184, 134, 11);
        /// <summary>
        /// DarkGray's channels are 169, above Gray's 128, so DarkGray is the lighter of the two.
        /// </summary>
        public static Color DarkGray { get; } = Color.FromArgb(255, 169, 169, 169);
        public static Color DarkGreen { get; } = Color.FromArgb(255, 0, 100, 0);
        public static Color DarkKhaki { get; } = Color.FromArgb(255, 189, 183, 107);
        public static Color DarkMagenta { get; } = Color.FromArgb(255, 139, 0, 139);
        public static Color DarkOliveGreen { get; } = Color.FromArgb(255, 85, 107, 47);
        public static Color DarkOrange { get; } = Color.FromArgb(255, 255, 140, 0);
        public static Color DarkOrchid { get; } = Color.FromArgb(255, 153, 50, 204);
        public static Color DarkRed { get; } = Color.FromArgb(255, 139, 0, 0);
        public static Color DarkSalmon { get; } = Color.FromArgb(255, 233, 150, 122);
        public static Color DarkSeaGreen { get; } = Color.FromArgb(255, 143, 188, 143);
        public static Color DarkSlateBlue { get; } = Color.FromArgb(255, 72, 61, 139);
        public static Color DarkSlateGray { get; } = Color.FromArgb(255, 47, 79, 79);
        public static Color DarkTurquoise { get; } = Color.FromArgb(255, 0, 206, 209);
        public static Color DarkViolet { get; } = Color.FromArgb(255, 148, 0, 211);
        public static Color DeepPink { get; } = Color.FromArgb(255, 255, 20, 147);
        public static Color DeepSkyBlue { get; } = Color.FromArgb(255, 0, 191, 255);
        public static Color DimGray { get; } = Color.FromArgb(255, 105, 105, 105);
        public static Color DodgerBlue { get; } = Color.FromArgb(255, 30, 144, 255);
        public static Color Firebrick { get; } = Color.FromArgb(255, 178, 34, 34);
        public static Color FloralWhite { get; } = Color.FromArgb(255, 255, 250, 240);
        public static Color ForestGreen { get; } = Color.FromArgb(255, 34, 139, 34);
        /// <summary>
        /// Fuchsia and Magenta share the same bytes, just as Aqua and Cyan do; both names resolve
        /// and compare equal.
        /// </summary>
        public static Color Fuchsia { get; } = Color.FromArgb(255, 255, 0, 255);
        public static Color Gainsboro { get; } = Color.FromArgb(255, 220, 220, 220);
        public static Color GhostWhite { get; } = Color.FromArgb(255, 248, 248, 255);
        public static Color Gold { get; } = Color.FromArgb(255, 255, 215, 0);
        public static Color Goldenrod { get; } = Color.FromArgb(255, 218, 165, 32);
        /// <summary>
        /// Gray's 128 is stored as about 0.50196 per channel, and R, G and B read back 128, so
        /// ToString gives "#808080FF".
        /// </summary>
        public static Color Gray { get; } = Color.FromArgb(255, 128, 128, 128);
        /// <summary>
        /// Green uses 128 on its green channel, while Lime uses the full 255.
        /// </summary>
        public static Color Green { get; } = Color.FromArgb(255, 0, 128, 0);
        public static Color GreenYellow { get; } = Color.FromArgb(255, 173, 255, 47);
        public static Color Honeydew { get; } = Color.FromArgb(255, 240, 255, 240);
        public static Color HotPink { get; } = Color.FromArgb(255, 255, 105, 180);
        public static Color IndianRed { get; } = Color.FromArgb(255, 205, 92, 92);
        public static Color Indigo { get; } = Color.FromArgb(255, 75, 0, 130);
        public static Color Ivory { get; } = Color.FromArgb(255, 255, 255, 240);
        public static Color Khaki { get; } = Color.FromArgb(255, 240, 230, 140);
        public static Color Lavender { get; } = Color.FromArgb(255, 230, 230, 250);
        public static Color LavenderBlush { get; } = Color.FromArgb(255, 255, 240, 245);
        public static Color LawnGreen { get; } = Color.FromArgb(255, 124, 252, 0);
        public static Color LemonChiffon { get; } = Color.FromArgb(255, 255, 250, 205);
        public static Color LightBlue { get; } = Color.FromArgb(255, 173, 216, 230);
        public static Color LightCoral { get; } = Color.FromArgb(255, 240, 128, 128);
        public static Color LightCyan { get; } = Color.FromArgb(255, 224, 255, 255);
        public static Color LightGoldenrodYellow { get; } = Color.FromArgb(255, 250, 250, 210);
        public static Color LightGray { get; } = Color.FromArgb(255, 211, 211, 211);
        public static Color LightGreen { get; } = Color.FromArgb(255, 144, 238, 144);
        public static Color LightPink { get; } = Color.FromArgb(255, 255, 182, 193);
        public static Color LightSalmon { get; } = Color.FromArgb(255, 255, 160, 122);
        public static Color LightSeaGreen { get; } = Color.FromArgb(255, 32, 178, 170);
        public static Color LightSkyBlue { get; } = Color.FromArgb(255, 135, 206, 250);
        public static Color LightSlateGray { get; } = Color.FromArgb(255, 119, 136, 153);
        public static Color LightSteelBlue { get; } = Color.FromArgb(255, 176, 196, 222);
        public static Color LightYellow { get; } = Color.FromArgb(255, 255, 255, 224);
        /// <summary>
        /// Lime is the colour with green at full 255 and red and blue at 0; Green is darker.
        /// </summary>
        public static Color Lime { get; } = Color.FromArgb(255, 0, 255, 0);
        public static Color LimeGreen { get; } = Color.FromArgb(255, 50, 205, 50);
        public static Color Linen { get; } = Color.FromArgb(255, 250, 240, 230);
        public static Color Magenta { get; } = Color.FromArgb(255, 255, 0, 255);
        public static Color Maroon { get; } = Color.FromArgb(255, 128, 0, 0);
        public static Color MediumAquamarine { get; } = Color.FromArgb(255, 102, 205, 170);
        public static Color MediumBlue { get; } = Color.FromArgb(255, 0, 0, 205);
        public static Color MediumOrchid { get; } = Color.FromArgb(255, 186, 85, 211);
        public static Color MediumPurple { get; } = Color.FromArgb(255, 147, 112, 219);
        public static Color MediumSeaGreen { get; } = Color.FromArgb(255, 60, 179, 113);
        public static Color MediumSlateBlue { get; } = Color.FromArgb(255, 123, 104, 238);
        public static Color MediumSpringGreen { get; } = Color.FromArgb(255, 0, 250, 154);
        public static Color MediumTurquoise { get; } = Color.FromArgb(255, 72, 209, 204);
        public static Color MediumVioletRed { get; } = Color.FromArgb(255, 199, 21, 133);
        public static Color MidnightBlue { get; } = Color.FromArgb(255, 25, 25, 112);
        public static Color MintCream { get; } = Color.FromArgb(255, 245, 255, 250);
        public static Color MistyRose { get; } = Color.FromArgb(255, 255, 228, 225);
        public static Color Moccasin { get; } = Color.FromArgb(255, 255, 228, 181);
        public static Color NavajoWhite { get; } = Color.FromArgb(255, 255, 222, 173);
        public static Color Navy { get; } = Color.FromArgb(255, 0, 0, 128);
        public static Color OldLace { get; } = Color.FromArgb(255, 253, 245, 230);
        public static Color Olive { get; } = Color.FromArgb(255, 128, 128, 0);
        public static Color OliveDrab { get; } = Color.FromArgb(255, 107, 142, 35);
        public static Color Orange { get; } = Color.FromArgb(255, 255, 165, 0);
        public static Color OrangeRed { get; } = Color.FromArgb(255, 255, 69, 0);
        public static Color Orchid { get; } = Color.FromArgb(255, 218, 112, 214);
        public static Color PaleGoldenrod { get; } = Color.FromArgb(255, 238, 232, 170);
        public static Color PaleGreen { get; } = Color.FromArgb(255, 152, 251, 152);
        public static Color PaleTurquoise { get; } = Color.FromArgb(255, 175, 238, 238);
        public static Color PaleVioletRed { get; } = Color.FromArgb(255, 219, 112, 147);
        public static Color PapayaWhip { get; } = Color.FromArgb(255, 255, 239, 213);
        public static Color PeachPuff { get; } = Color.FromArgb(255, 255, 218, 185);
        public static Color Peru { get; } = Color.FromArgb(255, 205, 133, 63);
        public static Color Pink { get; } = Color.FromArgb(255, 255, 192, 203);
        public static Color Plum { get; } = Color.FromArgb(255, 221, 160, 221);
        public static Color PowderBlue { get; } = Color.FromArgb(255, 176, 224, 230);
        public static Color Purple { get; } = Color.FromArgb(255, 128, 0, 128);
        public static Color Red { get; } = Color.FromArgb(255, 255, 0, 0);
        public static Color RosyBrown { get; } = Color.FromArgb(255, 188, 143, 143);
        public static Color RoyalBlue { get; } = Color.FromArgb(255, 65, 105, 225);
        public static Color SaddleBrown { get; } = Color.FromArgb(255, 139, 69, 19);
        public static Color Salmon { get; } = Color.FromArgb(255, 250, 128, 114);
        public static Color SandyBrown { get; } = Color.FromArgb(255, 244, 164, 96);
        public static Color SeaGreen { get; } = Color.FromArgb(255, 46, 139, 87);
        public static Color SeaShell { get; } = Color.FromArgb(255, 255, 245, 238);
        public static Color Sienna { get; } = Color.FromArgb(255, 160, 82, 45);
        public static Color Silver { get; } = Color.FromArgb(255, 192, 192, 192);
        public static Color SkyBlue { get; } = Color.FromArgb(255, 135, 206, 235);
        public static Color SlateBlue { get; } = Color.FromArgb(255, 106, 90, 205);
        public static Color SlateGray { get; } = Color.FromArgb(255, 112, 128, 144);
        public static Color Snow { get; } = Color.FromArgb(255, 255, 250, 250);
        public static Color SpringGreen { get; } = Color.FromArgb(255, 0, 255, 127);
        public static Color SteelBlue { get; } = Color.FromArgb(255, 70, 130, 180);
        public static Color Tan { get; } = Color.FromArgb(255, 210, 180, 140);
        public static Color Teal { get; } = Color.FromArgb(255, 0, 128, 128);
        public static Color Thistle { get; } = Color.FromArgb(255, 216, 191, 216);
        public static Color Tomato { get; } = Color.FromArgb(255, 255, 99, 71);
        public static Color Turquoise { get; } = Color.FromArgb(255, 64, 224, 208);
        public static Color Violet { get; } = Color.FromArgb(255, 238, 130, 238);
        public static Color Wheat { get; } = Color.FromArgb(255, 245, 222, 179);
        /// <summary>
        /// White has every byte at 255, so it prints as "#FFFFFFFF" and becomes Unity's (1, 1, 1,
        /// 1).
        /// </summary>
        public static Color White { get; } = Color.FromArgb(255, 255, 255, 255);
        public static Color WhiteSmoke { get; } = Color.FromArgb(255, 245, 245, 245);
        public static Color Yellow { get; } = Color.FromArgb(255, 255, 255, 0);
        /// <summary>
        /// A new colour must be a public static Color property placed above the index. The index
        /// casts every public static property to Color, so a property of another type throws
        /// InvalidCastException there. The index also rejects keys that match when case is ignored,
        /// so a name equal to an existing one in any case throws ArgumentException. Either failure
        /// happens while the type initialises, which leaves the whole class unusable.
        /// </summary>
        public static Color YellowGreen { get; } = Color.FromArgb(255, 154, 205, 50);

        // Declared after the colours so that they are set when it reads them.
        private static readonly Dictionary<string, Color> colorsByName = typeof(Colors)
            .GetProperties(BindingFlags.Public | BindingFlags.Static)
            .ToDictionary(property => property.Name, property => (Color)property.GetValue(null), StringComparer.OrdinalIgnoreCase);
    }
}
