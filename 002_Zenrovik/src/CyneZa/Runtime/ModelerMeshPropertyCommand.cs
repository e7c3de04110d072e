/*
 * Reads and writes a public instance property, named by PropertyName, on a CyneZaEditableMesh
 * through reflection. The mesh is stored together with its instance ID so it can be found again by
 * ID when the field holds no reference.
 */
using System.Reflection;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public sealed class ModelerMeshPropertyCommand : PropertyCommand
	{
		[SerializeField]
		private CyneZaEditableMesh modelerMesh;

		[SerializeField]
		private int modelerMeshInstanceID;

		[ValidationNotNull]
		public CyneZaEditableMesh ModelerMesh
		{
			get
			{
				// Both null checks must pass, so a lookup runs only when the field holds no
				// reference at all and a nonzero ID was recorded. An ID of 0 means no mesh was
				// set.
				if (modelerMesh == null && ReferenceEquals(modelerMesh, null) && modelerMeshInstanceID != 0)
				{
					modelerMesh = CyneZaEditableMesh.FindByInstanceID(modelerMeshInstanceID);
				}
				return modelerMesh;
			}
			set
			{
				modelerMesh = value;
				modelerMeshInstanceID = value?.GetInstanceID() ?? 0;
			}
		}

		protected override object GetValue()
		{
			return PropertyInfo.GetValue(ModelerMesh);
		}

		protected override void SetValue(object value)
		{
			PropertyInfo.SetValue(ModelerMesh, value);
		}

		/// <summary>
		/// Resolved on every access. GetProperty returns null when the mesh type has no public
		/// instance property with that name.
		/// </summary>
		private PropertyInfo PropertyInfo => ModelerMesh.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public);
	}
}
