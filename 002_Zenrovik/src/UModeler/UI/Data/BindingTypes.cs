/*
 * Binding direction, colour text formats, and where a binding finds its source object.
 */
namespace Zenrovik.UModeler.UI.Data
{
    public enum BindingMode
    {
        ReadOnly,
        ReadWrite,
        WriteOnly,
    }

    public enum ColorFormats
    {
        Default,
        Hexadecimal,
        HexadecimalTransparency,
        RGB,
        RGBA,
    }

    public enum SourceType
    {
        Instance,
        Self,
        Ancestor,
        TemplatedParent,
        Static,
    }
}
