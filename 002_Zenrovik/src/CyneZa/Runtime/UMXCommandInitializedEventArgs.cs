/*
 * Event data for the service's Initialized event, holding the undo and redo name arrays exactly as
 * they were passed in.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXCommandInitializedEventArgs : EventArgs
    {
        public UMXCommandInitializedEventArgs(string[] undoItems, string[] redoItems)
        {
            UndoItems = undoItems;
            RedoItems = redoItems;
        }

        public string[] UndoItems { get; }
        public string[] RedoItems { get; }        
    }
}
