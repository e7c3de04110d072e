/*
 * Abstract base for UV editor commands, adding nothing beyond UMXModelerCommandBase.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class UVEditorCommand : UMXModelerCommandBase
    {
        protected UVEditorCommand() : base()
        {
        }
    }
}
