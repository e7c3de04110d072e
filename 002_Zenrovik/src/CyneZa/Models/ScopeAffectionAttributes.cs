/*
 * Three parameterless attributes, each passing its own public string constant to the
 * ScopeAffectionAttribute base. Code can compare against these constants instead of repeating the
 * literal scope names.
 */
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Models
{
    public sealed class AffectsHotspotEditorAttribute : ScopeAffectionAttribute
    {
        public const string HotspotEditor = "HotspotEditor";

        public AffectsHotspotEditorAttribute() : base(HotspotEditor)
        {
        }
    }

    public sealed class AffectsPainting2DAttribute : ScopeAffectionAttribute
    {
        public const string Painting2D = "Painting2D";

        public AffectsPainting2DAttribute() : base(Painting2D)
        {
        }
    }

    public sealed class AffectsUVEditorAttribute : ScopeAffectionAttribute
    {
        public const string UVEditor = "UVEditor";

        public AffectsUVEditorAttribute() : base(UVEditor)
        {
        }
    }
}
