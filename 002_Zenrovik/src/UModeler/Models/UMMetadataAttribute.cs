/*
 * Attaches key/value pairs to types and members through repeatable attributes, reads them back as
 * read-only dictionaries, and layers two such dictionaries into one. GetMetadata collects every
 * UMMetadataAttribute on the target and keys the pairs by Key. Merge copies the first set and lets
 * the second overwrite it. Whenever a result would hold no pairs, all three methods return the
 * same shared empty dictionary instead of allocating a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Provides property metadata information for UModeler
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class UMMetadataAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the UMMetadataAttribute class.
        /// </summary>
        /// <param name="key">The metadata key.</param>
        /// <param name="value">The metadata value.</param>
        public UMMetadataAttribute(string key, object value)
        {
            // Key must be non-null because GetMetadata uses it as a dictionary key; Value may be
            // null.
            this.Key = key ?? throw new ArgumentNullException(nameof(key));
            this.Value = value;
        }

        /// <summary>
        /// Gets the metadata key.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// Gets the metadata value.
        /// </summary>
        public object Value { get; }

        /// <summary>
        /// Gets the empty read-only set of metadata.
        /// </summary>
        internal static IReadOnlyDictionary<string, object> Empty => empty;

        /// <summary>
        /// Gets the model type metadata.
        /// </summary>
        /// <param name="type">Model type</param>
        /// <returns>Metadata key-value pairs</returns>
        public static IReadOnlyDictionary<string, object> GetMetadata(Type type)
        {
            // Two attributes with the same Key on one type make ToDictionary throw
            // ArgumentException, so keys must be unique per target.
            var metadataAttributes = Attribute.GetCustomAttributes(type, typeof(UMMetadataAttribute)).Select((item) => item as UMMetadataAttribute);
            if (metadataAttributes.Any())
            {
                return metadataAttributes.ToDictionary((item) => item.Key, (item) => item.Value);
            }

            return empty;
        }

        /// <summary>
        /// Gets the property metadata.
        /// </summary>
        /// <param name="memberInfo">Member Info</param>
        /// <returns>Metadata key-value pairs</returns>
        public static IReadOnlyDictionary<string, object> GetMetadata(System.Reflection.MemberInfo memberInfo)
        {
            // This works like the type overload: duplicate keys on one member also throw in
            // ToDictionary below.
            var metadataAttributes = Attribute.GetCustomAttributes(memberInfo, typeof(UMMetadataAttribute)).Select((item) => item as UMMetadataAttribute);
            if (metadataAttributes.Any())
            {
                return metadataAttributes.ToDictionary((item) => item.Key, (item) => item.Value);
            }

            return empty;
        }

        /// <summary>
        /// Merges the metadata.
        /// </summary>
        /// <param name="metadata1">metadata 1</param>
        /// <param name="metadata2">metadata 2</param>
        /// <returns>Metadata key-value pairs</returns>
        public static IReadOnlyDictionary<string, object> Merge(IReadOnlyDictionary<string, object> metadata1, IReadOnlyDictionary<string, object> metadata2)
        {
            // The first set is copied so neither input is changed, and entries of metadata2 then
            // replace equal keys. For example, {a:1, b:2} merged with {b:3} gives {a:1, b:3}.
            var metadata = metadata1.ToDictionary((item) => item.Key, (item) => item.Value);
            foreach (var item in metadata2)
            {
                metadata[item.Key] = item.Value;
            }

            if (metadata.Any())
            {
                return metadata;
            }

            return empty;
        }

        /// <summary>
        /// This instance is shared by every empty result, so casting it back to Dictionary and
        /// adding to it would change what all later callers receive.
        /// </summary>
        private static readonly Dictionary<string, object> empty = new Dictionary<string, object>();
    }
}
