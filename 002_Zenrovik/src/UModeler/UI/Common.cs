/*
 * Carries event data for an application release and lets a class or property be tagged with a
 * style key that GetKey reads back from a type through reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
	public sealed class ApplicationReleasedEventArgs : EventArgs
	{
		#region Constructors

		/// <summary>
		/// Leaves IsReloading at its default, false.
		/// </summary>
		public ApplicationReleasedEventArgs() { }

		public ApplicationReleasedEventArgs(bool isReloading)
		{
			IsReloading = isReloading;
		}

		#endregion

		#region Public properties

		public bool IsReloading { get; }

		#endregion
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
	public class StyleAttribute : Attribute
	{
		#region Private Members

		private static readonly Dictionary<Type, object> keyByType = new Dictionary<Type, object>();

		#endregion

		#region Constructors

		public StyleAttribute(object key)
		{
			// Null is rejected here so that a null from GetKey can only mean the type carries no
			// StyleAttribute.
			this.Key = key ?? throw new ArgumentNullException("key");
		}

		#endregion

		#region Public properties

		public object Key { get; }

		#endregion

		#region Internal methods

		internal static object GetKey(Type type)
		{
			return GetKeyValue(type);
		}

		#endregion

		#region Private methods

		private static object GetKeyValue(Type type)
		{
			// The static Attribute lookup used here also searches base classes of the given type.
			StyleAttribute attribute = Attribute.GetCustomAttribute(type, typeof(StyleAttribute)) as StyleAttribute;
			if (attribute is not null)
				return attribute.Key;

			return null;
		}

		#endregion
	}
}
