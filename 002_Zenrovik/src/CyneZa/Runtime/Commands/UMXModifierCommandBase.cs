/*
 * Base for commands that act on the modeler's modifier collection, which it exposes as Modifiers.
 */
using System.ComponentModel;
using System.Runtime.Versioning;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.Commands
{
    /// <summary>
    /// 모디파이어 명령의 기반클래스.
    /// </summary>
    public abstract class UMXModifierCommandBase : UMXModelerCommandBase
    {
        /// <summary>
        /// 모디파이어 리스트.
        /// </summary>
        [Browsable(false)]
        public UMXModifierCollection Modifiers
        {
            get
            {
                // Read through ModelerMesh on each access, so it reflects the current modeler.
                return ModelerMesh.Modifiers;
            }
        }
    }
}
