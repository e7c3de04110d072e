/*
 * Event data for a finished command run, with IsRedoing telling a redo apart from a first
 * execution.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class UMXCommandExecutedEventArgs : UMXCommandEventArgs
    {
        public UMXCommandExecutedEventArgs(object commandObject, string commandName, bool isRedoing) : base(commandObject, commandName)
        {
            IsRedoing = isRedoing;
        }

        public bool IsRedoing { get; }
    }

}
