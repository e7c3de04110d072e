/*
 * Choices of the axis to mirror across and of the space the mirror origin is in.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public enum MirrorAxis
    {
        X,
        Y,
        Z,
    }

    public enum MirrorOriginType
    {
        Local,
        World,
        /// <summary>
        /// LocalObject has the same value as Local, so both names mean one setting.
        /// </summary>
        LocalObject = Local,
    }
}
