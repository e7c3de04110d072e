/*
 * Marker attribute for properties; it holds no data and defines no behavior.
 */
using System;

namespace Zenrovik.UModeler.Models {
	/// <summary>
	/// BaseEditorが適用されていることを示します。
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class BaseEditorAttribute : Attribute {
		public BaseEditorAttribute() {

		}
	}
}
