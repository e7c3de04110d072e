/*
 * Event data for a command: rejects a null command object or name with ArgumentNullException and
 * resolves the ICommand through UMXCommandService.GetCommand once, at construction.
 */
using System;
namespace Zenrovik.CyneZa.Runtime
{

    public class UMXCommandEventArgs : EventArgs
    {
        public UMXCommandEventArgs(object commandObject, string commandName)
        {
            CommandObject = commandObject ?? throw new ArgumentNullException(nameof(commandObject));
            Command = UMXCommandService.GetCommand(CommandObject);
            CommandName = commandName ?? throw new ArgumentNullException(nameof(commandName));
        }

        public ICommand Command { get; }
        public object CommandObject { get; }
        public string CommandName { get; }
    }
}
