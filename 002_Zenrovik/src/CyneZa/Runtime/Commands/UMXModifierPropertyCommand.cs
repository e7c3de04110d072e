using System.Collections.Generic;
using System.Runtime.Versioning;
using Zenrovik.UModeler.Models;
using UnityEngine;
using PropertyGroupDescriptors = System.Collections.Generic.List<Zenrovik.UModeler.Models.PropertyGroupDescriptor>;

namespace Zenrovik.CyneZa.Runtime.Commands
{
    /// <summary>
    /// 모디파이어의 프로퍼티 변경 명령.
    /// </summary>
    public sealed class UMXModifierPropertyCommand : ScriptablePropertyCommand<UMXModifier>
    {

    }
}
