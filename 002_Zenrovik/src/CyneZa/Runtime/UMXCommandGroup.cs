/*
 * Composite command that runs a fixed array of child commands in order on execute and in reverse
 * order on undo. Every execute and undo bumps a serialized counter, and once it is above zero the
 * array can no longer be replaced.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXCommandGroup : UMXCommand, ICommandGroup, ICommandPrefabModels
    {
        public UMXCommandGroup()
        {
        }

        public UMXCommandGroup(params ICommand[] commands)
        {
            Commands = commands;
        }

        public ICommand[] Commands
        {
            get => commands;
            set
            {
                // The group is locked after its first execute or undo, so the child set that was
                // run is the one that gets undone.
                if (executionCount > 0)
                    throw new InvalidOperationException(
                        "The value cannot be changed because the command has already been executed at least once.");

                if (value == null) throw new ArgumentNullException(nameof(value));

                // Null entries are rejected up front so that OnExecute and OnUndo never
                // dereference a null child.
                for (var index = 0; index < value.Length; index++)
                    if (value[index] == null)
                        throw new ArgumentException(
                            $"The value of the '{index}' of the command array has a value of null.", nameof(value));

                commands = value;
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            foreach (var command in commands)
                command.Execute(commandContext);

            executionCount++;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // Children are undone last-to-first, so each one is reverted before the earlier
            // commands it ran after.
            for (var index = commands.Length - 1; index >= 0; index--)
                commands[index].Undo(commandContext);

            executionCount++;
        }

        int[] ICommandPrefabModels.GetPrefabModelers()
        {
            var indexes = new int[commands.Length];

            for (var i = 0; i < commands.Length; i++)
            {
                // Children that are not prefab models get 0, so the result has one entry per
                // command at matching positions.
                indexes[i] = commands[i] is ICommandPrefabModel prefabModel ? prefabModel.GetSceneHandleIndex() : 0;
            }
            return indexes;
        }


        /// <summary>
        /// Yields the children one at a time, so callers of the interface never receive the backing
        /// array itself.
        /// </summary>
        IEnumerable<ICommand> ICommandGroup.Commands
        {
            get
            {
                foreach (var command in commands) yield return command;
            }
        }

        [SerializeReference] private ICommand[] commands;
        /// <summary>
        /// Serialized so that the lock on Commands survives Unity serialization.
        /// </summary>
        [SerializeField] private int executionCount;
    }
}
