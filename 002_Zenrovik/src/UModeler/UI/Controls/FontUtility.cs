/*
 * Provides attached font settings (foreground brush, font style and font size) that any UIElement
 * can carry, each registered with the Inherits flag. Static Get and Set pairs read and write these
 * values on a given element and reject a null element. Constants give named font sizes for
 * headings and body text.
 */
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public class FontUtility
    {
        public static readonly UIElementProperty ForegroundProperty = UIElementProperty.RegisterAttached<FontUtility, Brush, FrameworkElement>(
            "GetForeground",
            FrameworkElementPropertyFlags.Inherits);

        public static readonly UIElementProperty FontStyleProperty = UIElementProperty.RegisterAttached<FontUtility, FontStyle, FrameworkElement>(
            "GetFontStyle",
            FrameworkElementPropertyFlags.Inherits);

        /// <summary>
        /// Only the size gets an explicit default, DefaultFontSize (12); that constant is declared
        /// below, but because it is const it can be used here.
        /// </summary>
        public static readonly UIElementProperty FontSizeProperty = UIElementProperty.RegisterAttached<FontUtility, int, FrameworkElement>(
            "GetFontSize",
            DefaultFontSize,
            FrameworkElementPropertyFlags.Inherits);

        public const int DefaultFontSize = 12;
        /// <summary>
        /// Heading sizes drop by 2 per level, from 18 down to 8; level 4 and Paragraph both equal
        /// DefaultFontSize at 12.
        /// </summary>
        public const int HeadingLevel1 = 18;
        public const int HeadingLevel2 = 16;
        public const int HeadingLevel3 = 14;
        public const int HeadingLevel4 = 12;
        public const int HeadingLevel5 = 10;
        public const int HeadingLevel6 = 8;
        public const int Paragraph = 12;

        /// <summary>
        /// Every accessor checks element before touching it, so a null argument fails with
        /// ArgumentNullException rather than a NullReferenceException.
        /// </summary>
        public static Brush GetForeground(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            return (Brush)element.GetValue(ForegroundProperty);
        }

        public static void SetForeground(UIElement element, Brush value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            element.SetValue(ForegroundProperty, value);
        }

        public static FontStyle GetFontStyle(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            return (FontStyle)element.GetValue(FontStyleProperty);
        }

        public static void SetFontStyle(UIElement element, FontStyle value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            element.SetValue(FontStyleProperty, value);
        }

        public static int GetFontSize(UIElement element)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            // When no other value applies, the registered default of DefaultFontSize (12) is
            // returned.
            return (int)element.GetValue(FontSizeProperty);
        }

        public static void SetFontSize(UIElement element, int value)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException(nameof(element));
            }

            element.SetValue(FontSizeProperty, value);
        }
    }
}
