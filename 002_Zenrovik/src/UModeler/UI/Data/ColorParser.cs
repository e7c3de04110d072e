/*
 * Turns color text into a Color value, and each parser returns false with Color.Empty when its
 * format does not match. Default tries several formats in order and stops at the first that
 * succeeds: a named-color lookup through Colors, six-digit hex, eight-digit hex with trailing
 * alpha, rgb(...) and rgba(...). Every parser anchors a case-insensitive regex to the whole
 * string, so surrounding spaces or extra characters fail the match. Channel text the regex
 * captures is then range-checked by byte or double parsing before the color is built with alpha
 * first.
 */
namespace Zenrovik.UModeler.UI.Data
{
    using System.Globalization;
    using System.Text.RegularExpressions;

    internal static class ColorParser
    {
        public static bool Default (string text, out Color color)
        {
            // Named colors are checked before any numeric format, so a name wins over any other
            // reading of the same text.
            if (Colors.Contains(text))
            {
                color = Colors.Get(text);
                return true;
            }
            else if (Hexadecimal(text, out color))
            {
                return true;
            }
            else if (HexadecimalTransparency(text, out color))
            {
                return true;
            }
            else if (RGB(text, out color))
            {
                return true;
            }
            else if (RGBA(text, out color))
            {
                return true;
            }
            
            // This is reached only when no format matched, so callers must check the return value
            // rather than the out color.
            color = Color.Empty;
            return false;
        }

        public static bool Hexadecimal (string text, out Color color)
        {
            // The pattern takes an optional leading # and exactly three two-digit hex pairs;
            // three-digit shorthand such as #f80 does not match.
            const string pattern = @"^#?(?<r>[0-9a-f]{2})(?<g>[0-9a-f]{2})(?<b>[0-9a-f]{2})$";
            var match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            if (match.Success)
            {
                var rt = match.Groups["r"].Value;
                var gt = match.Groups["g"].Value;
                var bt = match.Groups["b"].Value;

                // The regex already limits each group to two hex digits, so these parses cannot
                // overflow; "#FF8000" yields r=255, g=128, b=0 at full opacity.
                if (byte.TryParse(rt, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r) &&
                    byte.TryParse(gt, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g) &&
                    byte.TryParse(bt, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                {
                    color = Color.FromArgb(255, r, g, b);
                    return true;
                }
            }

            color = Color.Empty;
            return false;
        }

        public static bool HexadecimalTransparency (string text, out Color color)
        {
            // This is the six-digit form plus a fourth pair for alpha, placed last as RRGGBBAA.
            const string pattern = @"^#?(?<r>[0-9a-f]{2})(?<g>[0-9a-f]{2})(?<b>[0-9a-f]{2})(?<a>[0-9a-f]{2})$";
            var match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            if (match.Success)
            {
                var rt = match.Groups["r"].Value;
                var gt = match.Groups["g"].Value;
                var bt = match.Groups["b"].Value;
                var at = match.Groups["a"].Value;

                if (byte.TryParse(rt, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r) &&
                    byte.TryParse(gt, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g) &&
                    byte.TryParse(bt, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b) &&
                    byte.TryParse(at, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var a))
                {
                    // Alpha is read from the end of the text but passed first; "ff800080" gives
                    // r=255, g=128, b=0 and alpha 128.
                    color = Color.FromArgb(a, r, g, b);
                    return true;
                }
            }

            color = Color.Empty;
            return false;
        }

        public static bool RGB (string text, out Color color)
        {
            // Spaces are allowed around each number but not between rgb and the parenthesis, and
            // each channel may have up to three digits.
            const string pattern = @"^rgb\(\s*(?<r>[0-9]{1,3})\s*,\s*(?<g>[0-9]{1,3})\s*,\s*(?<b>[0-9]{1,3})\s*\)$";
            var match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            if (match.Success)
            {
                var rt = match.Groups["r"].Value;
                var gt = match.Groups["g"].Value;
                var bt = match.Groups["b"].Value;

                // Three digits can reach 999, so byte parsing rejects values above 255, as in
                // "rgb(300,0,0)".
                if (byte.TryParse(rt, out var r) &&
                    byte.TryParse(gt, out var g) &&
                    byte.TryParse(bt, out var b))
                {
                    color = Color.FromArgb(255, r, g, b);
                    return true;
                }
            }

            color = Color.Empty;
            return false;
        }

        public static bool RGBA (string text, out Color color)
        {
            // Alpha is captured as any non-whitespace run and validated numerically below, so
            // forms like .5 or 5e-1 reach the double parse.
            const string pattern = @"^rgba\(\s*(?<r>[0-9]{1,3})\s*,\s*(?<g>[0-9]{1,3})\s*,\s*(?<b>[0-9]{1,3})\s*,\s*(?<a>\S+)\s*\)$";
            var match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            if (match.Success)
            {
                var rt = match.Groups["r"].Value;
                var gt = match.Groups["g"].Value;
                var bt = match.Groups["b"].Value;
                var at = match.Groups["a"].Value;

                // Color channels use the same 0-255 byte check as RGB, while alpha must lie in 0
                // to 1; NaN parses but fails both comparisons and is rejected.
                if (byte.TryParse(rt, out var r) &&
                    byte.TryParse(gt, out var g) &&
                    byte.TryParse(bt, out var b) &&
                    double.TryParse(at, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) &&
                    a >= 0 && a <= 1)
                {
                    // Scaling truncates rather than rounds: 0.5 gives 127.5, which is stored as
                    // 127, and 1 gives 255.
                    color = Color.FromArgb((byte)(a * 255), r, g, b);
                    return true;
                }
            }

            color = Color.Empty;
            return false;
        }

        /// <summary>
        /// This accepts the same rgba(...) text with the same checks as RGBA, and it is not among
        /// the formats Default tries.
        /// </summary>
        public static bool Unformat (string text, out Color color)
        {
            const string pattern = @"^rgba\(\s*(?<r>[0-9]{1,3})\s*,\s*(?<g>[0-9]{1,3})\s*,\s*(?<b>[0-9]{1,3})\s*,\s*(?<a>\S+)\s*\)$";
            var match = Regex.Match(text, pattern, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);

            if (match.Success)
            {
                var rt = match.Groups["r"].Value;
                var gt = match.Groups["g"].Value;
                var bt = match.Groups["b"].Value;
                var at = match.Groups["a"].Value;

                if (byte.TryParse(rt, out var r) &&
                    byte.TryParse(gt, out var g) &&
                    byte.TryParse(bt, out var b) &&
                    double.TryParse(at, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) &&
                    a >= 0 && a <= 1)
                {
                    // Alpha conversion works as in RGBA, so 0.25 becomes 63.
                    color = Color.FromArgb((byte)(a * 255), r, g, b);
                    return true;
                }
            }

            color = Color.Empty;
            return false;
        }
    }
}
