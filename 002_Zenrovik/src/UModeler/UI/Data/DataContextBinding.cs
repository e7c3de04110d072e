/*
 * Binds a path through a framework element's data context by prefixing "DataContext." and using
 * the element as the source.
 */
namespace Zenrovik.UModeler.UI.Data {
	public sealed class DataContextBinding : Binding {
		public DataContextBinding(FrameworkElement frameworkElement, string sourcePath) : base("DataContext." + sourcePath) {
			base.Source = frameworkElement;
		}

		new public object Source => base.Source;
		new public SourceType SourceType => base.SourceType;
	}
}
