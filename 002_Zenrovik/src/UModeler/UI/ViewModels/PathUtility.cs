/*
 * Separator constants for item paths, all taken from Path.AltDirectorySeparatorChar, which is '/'
 * on Windows and Unix; the root path is the separator on its own.
 */
using System.IO;

namespace Zenrovik.UModeler.UI.ViewModels
{
    internal static class PathUtility
    {
        public static readonly string Separator;
        public static readonly char SeparatorChar;
        public static readonly string Root;

        static PathUtility()
        {
            Separator = Path.AltDirectorySeparatorChar.ToString();
            SeparatorChar = Path.AltDirectorySeparatorChar;
            Root = Separator;
        }
    }
}
