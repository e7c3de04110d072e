/*
 * Turns a Brush into a color. Solid and theme brushes give their color; any other brush, including
 * null, gives the supplied default, which the one-argument overload sets to transparent.
 */
using Zenrovik.UModeler.UI.Data;
using Color = Zenrovik.UModeler.UI.Data.Color;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    static class RenderDataUtility
    {
        public static Color GetColor(Brush brush)
        {
            return GetColor(brush, Data.Colors.Transparent);
        }

        public static Color GetColor(Brush brush, Color defaultValue)
        {
            if (brush is SolidColorBrush solidColorBrush)
            {
                return solidColorBrush.Color;
            }
            else if (brush is ThemeColorBrush themeColorBrush)
            {
                return themeColorBrush.ThemeColor;
            }
            else
            {
                return defaultValue;
            }
        }
    }
}
