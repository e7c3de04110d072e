/*
 * Class attribute that carries a modifier's name, documentation link and descriptor type; the name
 * defaults to empty and a null name throws.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	[AttributeUsage(AttributeTargets.Class)]
	public class UMXModifierAttribute : Attribute
	{
		public string Name { get; } = string.Empty;
		public string DocumentUrl { get; set; } = string.Empty;
		public Type DescriptorType { get; set; }

		public UMXModifierAttribute()
		{
		}

		public UMXModifierAttribute(string name)
		{
			Name = name ?? throw new ArgumentNullException(nameof(name));
		}
	}
}
