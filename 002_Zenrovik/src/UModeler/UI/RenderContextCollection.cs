/*
 * Read-only view of an ObservableCollection of render contexts; only this assembly can create it,
 * and changes to the wrapped collection show through.
 */
using System.Collections.ObjectModel;

namespace Zenrovik.UModeler.UI
{
    public sealed class RenderContextCollection : ReadOnlyObservableCollection<RenderContext>
    {
        #region Constructors

        internal RenderContextCollection(ObservableCollection<RenderContext> collection)
            : base(collection)
        {
        }

        #endregion
    }
}
