/*
 * A typed front for FrameworkElementPropertySettings. The constructor points the untyped base
 * callback slots at private adapters, which cast the element and values to ElementType and
 * PropertyType and forward them to the typed callback properties. Those typed properties hide the
 * base ones with new, so assigning them never replaces the adapters.
 */
namespace Zenrovik.UModeler.UI
{
	public class FrameworkElementPropertySettings<ElementType, PropertyType> : FrameworkElementPropertySettings
		where ElementType : UIElement
	{
		/// <summary>
		/// The parameterless form means no flags, so it has no inheritance, layout or render
		/// behaviour.
		/// </summary>
		public FrameworkElementPropertySettings() : this(FrameworkElementPropertyFlags.None)
		{
		}

		/// <summary>
		/// The adapters read the typed callback properties each time they are invoked. A callback
		/// assigned after construction, as in an object initializer, is therefore still picked up.
		/// </summary>
		public FrameworkElementPropertySettings(FrameworkElementPropertyFlags flags) : base(flags)
		{
			base.ChangedCallback = new UIElementPropertyChangedCallback(this.Base_ChangedCallback);
			base.ValidateCallback = new UIElementPropertyValidateCallback(this.Base_ValidateCallback);
			base.ValueCallback = new UIElementPropertyValueCallback(this.Base_ValueCallback);
		}

		public new UIElementPropertyChangedCallback<ElementType, PropertyType> ChangedCallback { get; set; }

		public new UIElementPropertyValidateCallback<ElementType, PropertyType> ValidateCallback { get; set; }

		public new UIElementPropertyValueCallback<ElementType, PropertyType> ValueCallback { get; set; }

		public new PropertyType DefaultValue
		{
			get { return (PropertyType)base.DefaultValue; }
			set { base.DefaultValue = value; }
		}

		private void Base_ChangedCallback(UIElement element, object oldValue, object newValue)
		{
			this.ChangedCallback?.Invoke((ElementType)element, (PropertyType)oldValue, (PropertyType)newValue);
		}

		private void Base_ValidateCallback(UIElement element, object value)
		{
			this.ValidateCallback?.Invoke((ElementType)element, (PropertyType)value);
		}

		/// <summary>
		/// With no typed value callback the value passes through unchanged. With one, baseValue
		/// must be castable to PropertyType or the cast throws.
		/// </summary>
		private object Base_ValueCallback(UIElement element, object baseValue)
		{
			if (this.ValueCallback != null)
				return this.ValueCallback.Invoke((ElementType)element, (PropertyType)baseValue);

			return baseValue;
		}
	}
}
