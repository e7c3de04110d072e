/*
 * Names the ResourceDictionary subclass that holds the resources for the class it marks. A Type
 * argument is checked at once. A string name is only stored, then resolved, checked and cached the
 * first time ResourceType is read.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceAttribute : Attribute
    {
        private readonly string resourceTypeName;
        private Type resourceType;

        public ResourceAttribute(string resourceTypeName)
        {
            this.resourceTypeName = resourceTypeName ?? throw new ArgumentNullException(nameof(resourceTypeName));
        }

        public ResourceAttribute(Type resourceType)
        {
            if (resourceType == null)
            {
                throw new ArgumentNullException(nameof(resourceType));
            }

            this.ValidateDeclareType(resourceType);
            this.resourceTypeName = resourceType.AssemblyQualifiedName;
        }

        public Type ResourceType
        {
            get
            {
                if (this.resourceType == null)
                {
                    // Type.GetType, given a name that is not assembly-qualified, searches only the
                    // calling assembly and the core library. A failure here throws on every read,
                    // because nothing is cached.
                    var type = Type.GetType(this.resourceTypeName);
                    if (type == null)
                    {
                        throw new InvalidOperationException($"Type '{this.resourceTypeName}' does not exist.");
                    }

                    this.ValidateDeclareType(type);
                    this.resourceType = type;
                }
                return this.resourceType;
            }
        }

        /// <summary>
        /// Accepts ResourceDictionary itself and any subclass; any other type throws
        /// ArgumentException.
        /// </summary>
        private void ValidateDeclareType(Type resourceType)
        {
            if (!typeof(ResourceDictionary).IsAssignableFrom(resourceType))
            {
                throw new ArgumentException($"Type '{resourceType}' must be a type inherited from '{typeof(ResourceDictionary)}'.", nameof(resourceType));
            }
        }
    }
}
