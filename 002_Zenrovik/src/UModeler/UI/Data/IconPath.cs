/*
 * Builds slash-separated icon path strings from a type's full name, an object's runtime type or a
 * namespace, optionally followed by a sub-path, and converts them implicitly to string. Only the
 * type or namespace part has its dots replaced: for a type Foo.Bar with path "icon.png", the
 * result is "Foo/Bar/icon.png".
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    public class IconPath
    {
        private readonly string path;

        public IconPath(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Only dots are replaced, so a nested type keeps its '+' separator in the result.
            this.path = type.FullName.Replace(".", "/") ?? "";
        }

        public IconPath(Type type, string path)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this.path = type.FullName.Replace(".", "/") + "/" + path;
        }

        public IconPath(object obj, string path)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this.path = obj.GetType().FullName.Replace(".", "/") + "/" + path;
        }

        public IconPath(string @namespace, string path)
        {
            if (@namespace == null)
            {
                throw new ArgumentNullException(nameof(@namespace));
            }

            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            this.path = @namespace.Replace(".", "/") + "/" + path;
        }

        /// <summary>
        /// Takes a finished path verbatim, without dot replacement; only derived types can call it.
        /// </summary>
        protected IconPath(string path)
        {
            this.path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public static implicit operator string(IconPath iconPath)
        {
            return iconPath.path;
        }
    }
}
