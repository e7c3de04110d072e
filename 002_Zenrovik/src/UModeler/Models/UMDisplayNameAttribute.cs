/*
 * A display-name attribute usable on classes, enums, events, properties, fields and methods that
 * adds a multiline display name beside the single-line one; both start as empty strings.
 */
using System;
using System.ComponentModel;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method, AllowMultiple = false)]
    public class UMDisplayNameAttribute : DisplayNameAttribute
    {
        private string multilineDisplayName = string.Empty;

        public UMDisplayNameAttribute() : this(string.Empty)
        {
        }

        public UMDisplayNameAttribute(string displayName) : base(displayName)
        {
        }

        public string MultilineDisplayName
        {
            get => multilineDisplayName;
            // Null is rejected so that readers can test against the empty string.
            set => multilineDisplayName = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}
