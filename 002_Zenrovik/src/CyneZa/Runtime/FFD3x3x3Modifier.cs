/*
 * Defines the "FFD 3x3x3" free-form deformation modifier, with its display name, priority and
 * documentation attributes.
 */
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Free-form deformation 3x3x3
    /// </summary>
    [UMXModifier(DocumentUrl = "modeling/ffd-modifier")]
    [Priority(40)]
    [DisplayName("FFD 3x3x3")]
    [UMPropertyGroup]
    [System.Serializable]
    public class FFD3x3x3Modifier : FFDModifier
    {
        /// <summary>
        /// The only member the class adds: it overrides the cage segment count declared by
        /// FFDModifier, so all deformation behaviour comes from the base class.
        /// </summary>
        public override int CageSegment => 3;
    }
}
