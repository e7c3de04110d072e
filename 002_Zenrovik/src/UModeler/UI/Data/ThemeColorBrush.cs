/*
 * A brush that paints a ThemeColor: the dark or the light colour as the theme selects.
 */
namespace Zenrovik.UModeler.UI.Data
{
    public sealed class ThemeColorBrush : Brush
    {
        public static readonly UIElementProperty ThemeColorProperty = UIElementProperty.Register<ThemeColorBrush, ThemeColor>(nameof(ThemeColor));

        public ThemeColor ThemeColor
        {
            get => (ThemeColor)this.GetValue(ThemeColorProperty);
            set => this.SetValue(ThemeColorProperty, value);
        }

        public static ThemeColorBrush FromThemeColor(ThemeColor themeColor)
        {
            return new ThemeColorBrush { ThemeColor = themeColor };
        }
    }
}
