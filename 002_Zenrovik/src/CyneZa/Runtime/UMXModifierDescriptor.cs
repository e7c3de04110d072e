/*
 * Keeps a registry of descriptors for modifier types. The static constructor scans
 * StartupAssemblies for concrete UMXModifier subclasses that carry UMXModifierAttribute. It
 * creates a descriptor for each one, possibly of a custom descriptor subclass, and indexes it by
 * type and by name. GetDescriptor resolves a descriptor from an instance, a Type or a name string.
 * CreateInstance and DeserializeInstance build ScriptableObject modifiers from a descriptor, and
 * differ only in that CreateInstance first resets the modifier through UMPropertyContext.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using Zenrovik.UModeler.Models;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXModifierDescriptor
    {
        /// <summary>
        /// Both maps are filled only in the static constructor and are not modified afterwards.
        /// </summary>
        private static readonly Dictionary<Type, UMXModifierDescriptor> descriptorByType =
            new Dictionary<Type, UMXModifierDescriptor>();

        private static readonly Dictionary<string, UMXModifierDescriptor> descriptorByName =
            new Dictionary<string, UMXModifierDescriptor>();

        /// <summary>
        /// Built lazily by GetDescriptors from descriptorByType.
        /// </summary>
        private static UMXModifierDescriptor[] descriptors;

        private readonly UMXModifierAttribute attribute;

        /// <summary>
        /// Two modifiers resolving to the same Name make descriptorByName.Add throw inside the
        /// static constructor, which surfaces as a TypeInitializationException on first use of this
        /// class.
        /// </summary>
        static UMXModifierDescriptor()
        {
            var modifierTypes = StartupAssemblies.Items
                .SelectMany(assembly => assembly.GetTypes())
                .Where(type => type.IsClass && !type.IsAbstract)
                .Where(type => typeof(UMXModifier).IsAssignableFrom(type))
                .Select(type => new
                {
                    type,
                    attribute =
                        Attribute.GetCustomAttribute(type, typeof(UMXModifierAttribute)) as UMXModifierAttribute
                })
                .Where(a => a.attribute != null)
                .Select(a => new { Type = a.type, Attribute = a.attribute });
            foreach (var modifierType in modifierTypes)
            {
                var type = modifierType.Type;
                var descriptor = CreateDescriptor(modifierType.Attribute, type);
                descriptorByType.Add(type, descriptor);
                descriptorByName.Add(descriptor.Name, descriptor);
            }
        }

        #region GetDescriptor

        public static UMXModifierDescriptor GetDescriptor(UMXModifier modifier)
        {
            if (modifier == null)
            {
                throw new ArgumentNullException("modifier");
            }
            return GetDescriptor(modifier.GetType());
        }

        /// <summary>
        /// An unregistered type becomes an ArgumentException carrying the original exception, while
        /// a null type throws ArgumentNullException from the dictionary uncaught.
        /// </summary>
        public static UMXModifierDescriptor GetDescriptor(Type modifierType)
        {
            try
            {
                return descriptorByType[modifierType];
            }
            catch (KeyNotFoundException exception)
            {
                throw new ArgumentException(string.Format("invalid modifier type: '{0}'", modifierType),
                    "modifierType", exception);
            }
        }

        /// <summary>
        /// A resolvable type name is looked up by type, and an unregistered type still throws
        /// there; only names Type.GetType cannot resolve fall back to the descriptor Name map.
        /// </summary>
        public static UMXModifierDescriptor GetDescriptor(string modifierTypeName)
        {
            var type = System.Type.GetType(modifierTypeName);
            if (type != null)
            {
                return GetDescriptor(type);
            }
            try
            {
                return descriptorByName[modifierTypeName];
            }
            catch (KeyNotFoundException exception)
            {
                throw new ArgumentException("invalid modifier type name: '" + modifierTypeName + "'", "modifierType",
                    exception);
            }
        }

        public static UMXModifierDescriptor[] GetDescriptors()
        {
            // Cached on first call, which holds because the registry does not change after static
            // construction.
            if (descriptors == null)
            {
                descriptors = descriptorByType.Values.ToArray();
            }
            return descriptors;
        }

        #endregion

        public UMXModifierDescriptor(UMXModifierAttribute attribute, Type modifierType)
        {
            this.attribute = attribute ?? throw new ArgumentNullException("attribute");
            ModifierType = modifierType ?? throw new ArgumentNullException("modifierType");
            // An empty attribute Name falls back to the class name with "Modifier" removed, for
            // example SmoothModifier gives "Smooth".
            Name = attribute.Name != string.Empty ? attribute.Name : ToModifierName(modifierType.Name);
            Group = GroupAttribute.GetGroup(modifierType);
            Priority = PriorityAttribute.GetPriority(modifierType);
            DisplayName = AttributeUtility.GetDisplayName(modifierType, Name);
            Description = AttributeUtility.GetDescription(modifierType);
            // A null DocumentUrl is stored as an empty string.
            DocumentUrl = attribute.DocumentUrl ?? string.Empty;
            IsBrowsable = AttributeUtility.GetBrowsable(modifierType);
        }

        public Type ModifierType { get; }

        public string Name { get; }

        public virtual string Group { get; }

        public virtual int Priority { get; }

        public virtual string DisplayName { get; }

        public virtual string Description { get; }

        public virtual string DocumentUrl { get; }

        public virtual bool IsBrowsable { get; }

        public UMXModifier CreateInstance(CyneZaEditableMesh modelerMesh)
        {
            // The resulting modifier receives DisplayName as its Name before Initialize binds it
            // to the mesh.
            var modifier = ScriptableObject.CreateInstance(ModifierType) as UMXModifier;
            UMPropertyContext context = new UMPropertyContext(modifier);
            context.Reset();
            modifier.Name = DisplayName;
            modifier.Initialize(modelerMesh);
            return modifier;
        }

        public UMXModifier DeserializeInstance(CyneZaEditableMesh modelerMesh)
        {
            // Same as CreateInstance but skips the UMPropertyContext reset.
            var modifier = ScriptableObject.CreateInstance(ModifierType) as UMXModifier;
            modifier.Name = DisplayName;
            modifier.Initialize(modelerMesh);
            return modifier;
        }

        #region CreateInstance

        public static UMXModifier CreateInstance(Type modifierType, CyneZaEditableMesh modelerMesh)
        {
            return GetDescriptor(modifierType).CreateInstance(modelerMesh);
        }

        internal static UMXModifier CreateInstance(string modifierTypeName, CyneZaEditableMesh modelerMesh)
        {
            return GetDescriptor(modifierTypeName).CreateInstance(modelerMesh);
        }

        #endregion

        #region private

        private static string ToModifierName(string modifierTypeName)
        {
            // Replace removes every occurrence, so ModifierStackModifier would become "Stack".
            return modifierTypeName.Replace("Modifier", "");
        }

        private static UMXModifierDescriptor CreateDescriptor(UMXModifierAttribute attribute, Type modifierType)
        {
            // The descriptor class must be UMXModifierDescriptor or a subclass.
            var descriptorType = attribute.DescriptorType ?? typeof(UMXModifierDescriptor);
            if (descriptorType != typeof(UMXModifierDescriptor) &&
                !descriptorType.IsSubclassOf(typeof(UMXModifierDescriptor)))
            {
                throw new InvalidOperationException(string.Format("'{0}' is not {1}.", descriptorType,
                    nameof(UMXModifierDescriptor)));
            }

            object[] args = { attribute, modifierType };
            // Activator needs a constructor taking (UMXModifierAttribute, Type); without one it
            // throws MissingMethodException.
            return (UMXModifierDescriptor)Activator.CreateInstance(descriptorType, args);
        }

        #endregion
    }
}
