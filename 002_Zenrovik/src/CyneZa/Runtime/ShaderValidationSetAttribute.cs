/*
 * Validation attribute whose allowed values are the shader texture properties that the channel
 * can write to: those of its paint data's material and those its sibling channels already use,
 * as TexturePaintChannel.ShaderVariables lists them.
 */
using System.Collections;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    internal class ShaderValidationSetAttribute : ValidationSetAttribute
    {
        protected override IEnumerable OnGetItems(object instance, string propertyName)
        {
            return ((TexturePaintChannel)instance).ShaderVariables;
        }
    }
}
