/*
 * Adds an attached tooltip string to any UIElement, read and written through the static GetTooltip
 * and SetTooltip accessors.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    public class TooltipUtility
    {
        public static readonly UIElementProperty TooltipProperty = UIElementProperty.RegisterAttachedString<TooltipUtility>(nameof(GetTooltip));

        public static string GetTooltip(UIElement element)
        {
            return (string)element.GetValue(TooltipProperty);
        }
        public static void SetTooltip(UIElement element, string value)
        {
            element.SetValue(TooltipProperty, value);
        }
    }
}
