/*
 * Picks a name not yet in a collection by appending a counter in parentheses to a default name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public class NameUtility
    {
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.ArgumentException"/>
        public static string GenerateNewName(IEnumerable<string> names, string defaultName)
        {
            if (names == null)
            {
                throw new ArgumentNullException(nameof(names));
            }

            if (defaultName == null)
            {
                throw new ArgumentNullException(nameof(defaultName));
            }

            if (defaultName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(defaultName));
            }

            if (names.Contains(defaultName) == false)
            {
                return defaultName;
            }

            int i = 1;
            string newName;

            for (newName = string.Empty; names.Contains($"{defaultName} ({i})"); i++)
            {
            }

            return $"{defaultName} ({i})";
        }
    }
}
