/*
 * Global theme name shared by all UI code, starting as Dark. Setting Theme to a different string
 * raises the static Changed event with a null sender; setting the same value raises nothing. Any
 * string is accepted.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public static class RenderTheme
    {
        public const string Dark = "Dark";
        public const string Light = "Light";

        static string theme = Dark;
        public static event EventHandler Changed;

        public static string Theme
        {
            get
            {
                return theme;
            }
            set
            {
                if (theme != value)
                {
                    theme = value;
                    Changed?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        public static bool IsDark
        {
            get
            {
                // Exact, case-sensitive comparison with the Dark constant.
                return Theme == Dark;
            }
        }
    }
}
