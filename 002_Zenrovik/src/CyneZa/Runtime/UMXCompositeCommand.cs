/*
 * Groups child commands into one undoable unit. On a first execute the child list is cleared and
 * the subclass's ExecuteCommandsImpl runs, calling ExecuteAndAddCommand to execute and record each
 * child. A redo replays the recorded children instead of rebuilding them, and undo walks them
 * backward. The list is serialized by reference, so children of different concrete types keep
 * their types.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class UMXCompositeCommand : UMXModelerCommandBase, ICommandGroup
    {
        protected abstract void ExecuteCommandsImpl();

        [UnityEngine.SerializeReference]
        private List<ICommand> commandList = new List<ICommand>();

        /// <summary>
        /// Combines the hints of every modeler child with bitwise OR; children of other command
        /// types add nothing.
        /// </summary>
        public override EdBuildHint BuildHint
        {
            get
            {
                var hint = EdBuildHint.None;
                foreach(var command in CommandList)
                {
                    if(command is UMXModelerCommandBase modelerCommand)
                    {
                        hint |= modelerCommand.BuildHint;
                    }
                }
                return hint;
            }
        }
        protected void ExecuteAndAddCommand(ICommand command)
        {
            // Root is set to this composite, which makes each child log its execute with an
            // indent.
            var commandContext = new UMXCommandContext { Root = this, Application = UMXCommandService.Application };
            command.Execute(commandContext);
            commandList.Add(command);
        }

        protected void ExecuteAndAddCommand<T>(T command) where T : ICommand
        {
            ExecuteAndAddCommand((ICommand)command);
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            if (commandContext.IsRedoing)
            {
                foreach (var command in commandList)
                {
                    var modelerCommand = command as UMXModelerCommandBase;
                    // During redo, a modeler child runs only if Verify passes; other command types
                    // always run.
                    if(modelerCommand == null || modelerCommand.Verify())
                    {
                        command.Execute(commandContext);
                    }
                }
            }
            else
            {
                // Clearing first keeps a repeated non-redo execute from piling new children onto
                // old ones.
                commandList.Clear();
                ExecuteCommandsImpl();
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // 역 순서대로 Undo
            for (var i = commandList.Count - 1; i >= 0; i--)
                commandList[i].Undo(commandContext);
        }

        protected List<ICommand> CommandList => commandList;

        public override void EnqueueLateEdMeshBuilding()
        {
            foreach (var command in commandList)
            {
                var modelerCommand = command as UMXModelerCommandBase;
                modelerCommand?.EnqueueLateEdMeshBuilding();
            }
        }
        /// <summary>
        /// Children are yielded one by one, so callers of the interface get a sequence rather than
        /// the mutable list.
        /// </summary>
        IEnumerable<ICommand> ICommandGroup.Commands
        {
            get
            {
                foreach (var command in commandList)
                {
                    yield return command;
                }
            }
        }
    }
}
