/*
 * Checks the parts of an item path: a name is not empty and holds no separator; a category path
 * begins and ends with the separator ("/" alone is the root); an item path ends in a name.
 */
using System;

namespace Zenrovik.UModeler.UI.ViewModels
{
    internal static class NameValidator
    {
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static void ValidateName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (name == string.Empty || name.IndexOf(PathUtility.SeparatorChar) >= 0)
            {
                throw new ArgumentException($"'{name}' is not a valid name: it must not be empty or contain '{PathUtility.Separator}'.", nameof(name));
            }
        }

        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static void ValidateCategoryPath(string categoryPath)
        {
            if (categoryPath == null)
            {
                throw new ArgumentNullException(nameof(categoryPath));
            }

            if (!categoryPath.StartsWith(PathUtility.Separator) || !categoryPath.EndsWith(PathUtility.Separator))
            {
                throw new ArgumentException($"'{categoryPath}' is not a valid category path: it must begin and end with '{PathUtility.Separator}'.", nameof(categoryPath));
            }
        }

        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static void ValidateItemPath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            ValidateName(path.Substring(path.LastIndexOf(PathUtility.SeparatorChar) + 1));
        }
    }
}
