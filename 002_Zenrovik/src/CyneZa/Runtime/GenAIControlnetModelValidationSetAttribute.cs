/*
 * Validation attribute whose allowed values are the shared ControlNet model list in
 * PaintBrushSettings; SetModelList replaces that list's contents.
 */
using System.Collections;
using System.Reflection;

namespace Zenrovik.CyneZa.Runtime
{
	internal class GenAIControlnetModelValidationSetAttribute : Zenrovik.UModeler.Models.ValidationSetAttribute
	{
		public static void SetModelList(string[] items)
		{
			PaintBrushSettings.ControlnetModelList.Clear();
			for (int index = 0; index < items.Length; ++index)
				PaintBrushSettings.ControlnetModelList.Add(items[index]);
		}

		protected override IEnumerable OnGetItems(object instance, string propertyName)
		{
			return PaintBrushSettings.ControlnetModelList;
		}

		protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
		{
			if (value == null)
				return null;
			try
			{
				return base.OnCorrect(instance, propertyInfo, value);
			}
			catch
			{
				// When the base correction throws, the value is accepted and appended, so later
				// checks of it pass; a non-string value makes this cast throw.
				PaintBrushSettings.ControlnetModelList.Add((string) value);
				return value;
			}
		}
	}
}
