/*
 * Free-form deformation modifier whose cage has 4 segments, giving its 4x4x4 control lattice.
 */
using System.ComponentModel;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    [UMXModifier(DocumentUrl = "modeling/ffd-modifier")]
    [DisplayName("FFD 4x4x4")]
    [UMPropertyGroup]
    [Priority(50)]
    public class FFD4x4x4Modifier : FFDModifier
    {
        public override int CageSegment => 4;
    }
}
