/*
 * Attribute for methods and properties, allowed more than once per member, that names the scopes a
 * member affects, plus IsLazy and AdditionalCount options. PropertiesObject copies these three
 * values into a ScopeAffectionInfo.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public class ScopeAffectionAttribute : DependencyAttributeBase
    {
        /// <summary>
        /// Null and empty strings are rejected; any other string is stored as given, without
        /// parsing.
        /// </summary>
        public ScopeAffectionAttribute(string scopes)
        {
            if (scopes == null)
            {
                throw new ArgumentNullException(nameof(scopes));
            }
            if (scopes == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(scopes));
            }

            Scope = scopes;
        }

        public string Scope { get; }

        public bool IsLazy { get; set; }

        public int AdditionalCount { get; set; }
    }
}
