/*
 * Registers the 2x2x2 variant of the free-form deformation modifier. It only sets the cage segment
 * count to 2 for the FFDModifier base.
 */
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Free-form deformation 2x2x2
    /// </summary>
    [UMXModifier(DocumentUrl = "modeling/ffd-modifier")]
    [Priority(30)]
    [DisplayName("FFD 2x2x2")]
    [UMPropertyGroup]
    [System.Serializable]
    public class FFD2x2x2Modifier : FFDModifier
    {
        public override int CageSegment => 2;
    }
}
