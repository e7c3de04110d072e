/*
 * Marks a property as affecting the scope named "Inspector".
 */
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    public sealed class AffectsInspectorAttribute : ScopeAffectionAttribute
    {
        public const string Inspector = "Inspector";

        public AffectsInspectorAttribute() : base(Inspector) { }
    }
}
