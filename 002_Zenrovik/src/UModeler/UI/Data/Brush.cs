/*
 * Abstract base for brushes; its internal constructor keeps subclasses inside this assembly.
 */
namespace Zenrovik.UModeler.UI.Data
{
    public abstract class Brush : UIElement
    {
        internal Brush()
        {
        }
    }
}
