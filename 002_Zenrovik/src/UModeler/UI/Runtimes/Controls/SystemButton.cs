/*
 * Adds an ImageSource value to the runtime system button and stores it as a registered UI element
 * property. Because the property is registered with the Layout flag, setting a new image can cause
 * the button to be laid out again rather than only redrawn.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Runtimes.Controls
{
//============================================================================
// ■ Button
//============================================================================
	internal sealed class SystemButton : Zenrovik.UModeler.UI.Controls.Button
	{
	//========================================================================
	// ● 의존 속성
	//========================================================================

		// ○ ImageSource
		public static readonly UIElementProperty ImageSourceProperty = UIElementProperty.Register<SystemButton, object>("ImageSource", FrameworkElementPropertyFlags.Layout);

	//========================================================================
	// ● 속성
	//========================================================================
		public object ImageSource
		{
			// Reads the value through the shared property store rather than a backing field, so
			// whatever ImageSourceProperty has been set to is what comes back.
			get => this.GetValue(ImageSourceProperty);
			set => this.SetValue(ImageSourceProperty, value);
		}
	}
}
