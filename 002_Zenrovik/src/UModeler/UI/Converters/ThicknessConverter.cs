/*
 * Overrides chosen sides of a thickness with fixed values in both directions. A NaN side is left
 * as it came in.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ThicknessConverter : IValueConverter
    {
        /// <summary>
        /// NaN marks a side as not overridden. All four default to NaN, so by default the value
        /// passes through unchanged.
        /// </summary>
        public Single Left { get; set; } = Single.NaN;
        public Single Top { get; set; } = Single.NaN;
        public Single Right { get; set; } = Single.NaN;
        public Single Bottom { get; set; } = Single.NaN;

        public Object Convert(Object value, Type targetType)
        {
            // With only Top = 0 set, (5, 5, 5, 5) becomes (5, 0, 5, 5).
            if (value is Thickness thickness)
            {
                if (!Single.IsNaN(this.Left))
                {
                    thickness.Left = this.Left;
                }

                if (!Single.IsNaN(this.Top))
                {
                    thickness.Top = this.Top;
                }

                if (!Single.IsNaN(this.Right))
                {
                    thickness.Right = this.Right;
                }

                if (!Single.IsNaN(this.Bottom))
                {
                    thickness.Bottom = this.Bottom;
                }

                return thickness;
            }

            return value;
        }

        /// <summary>
        /// Applies the same overrides as Convert, so a round trip leaves the overridden sides at
        /// their fixed values.
        /// </summary>
        public Object ConvertBack(Object value, Type targetType)
        {
            if (value is Thickness thickness)
            {
                if (!Single.IsNaN(this.Left))
                {
                    thickness.Left = this.Left;
                }

                if (!Single.IsNaN(this.Top))
                {
                    thickness.Top = this.Top;
                }

                if (!Single.IsNaN(this.Right))
                {
                    thickness.Right = this.Right;
                }

                if (!Single.IsNaN(this.Bottom))
                {
                    thickness.Bottom = this.Bottom;
                }

                return thickness;
            }

            return value;
        }
    }
}
