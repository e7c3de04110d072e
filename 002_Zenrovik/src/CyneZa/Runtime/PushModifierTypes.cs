/*
 * Projection choice, surface or screen, and a reset, plus or subtract select mode.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public enum ProjectionType
    {
        Surface, Screen
    }

    public enum SelectMode
    {
        Reset, Plus, Subtract
    }
}
