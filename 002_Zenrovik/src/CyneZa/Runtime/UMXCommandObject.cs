/*
 * Wraps a command in a ScriptableObject so the command can be serialized by reference and
 * replayed, and keeps a static registry from each command to its wrapper. Assigning Command
 * registers the command, while enabling and disabling the wrapper add and remove its entry.
 * GetObject finds the wrapper for a given command. Redo and Undo build a context and run the
 * command, then copy its serialized fields back onto the instance first assigned, so code holding
 * that instance sees the new state after deserialization has swapped in a new command object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    internal sealed class UMXCommandObject : ScriptableObject, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Shared by all wrappers and emptied only by Clear. Dictionary.Add throws if a command is
        /// already a key, so each command instance can be registered by only one wrapper at a time.
        /// </summary>
        private static readonly Dictionary<ICommand, UMXCommandObject> CommandObjectByCommand = new Dictionary<ICommand, UMXCommandObject>();
        /// <summary>
        /// Holds the instance given to the Command setter. It has no serialization attribute, so
        /// after a reload it keeps what the setter last assigned, while command may be a freshly
        /// deserialized copy.
        /// </summary>
        private ICommand originalCommand;

        [SerializeReference] private ICommand command;

        public static UMXCommandObject GetObject(ICommand command)
        {
            if (CommandObjectByCommand.TryGetValue(command, out var commandObject))
            {
                return commandObject;
            }

            // Falls back to a linear scan that matches on each wrapper's current command field.
            // This finds a wrapper whose registry key no longer equals its command.
            var query = CommandObjectByCommand.Where((a) => a.Value.command == command);
            if (query != null && query.Any())
            {
                return query.First().Value;
            }

            return null;
        }

        public override string ToString()
        {
            if (command != null)
            {
                return string.Format("{0}", command);
            }
            return base.ToString();
        }

        public static void Clear()
        {
            CommandObjectByCommand.Clear();
        }

        public void Redo()
        {
            // Redo passes the service's IsRedoing flag, while Undo below leaves that flag at its
            // default.
            UMXCommandContext commandContext = new UMXCommandContext()
            {
                IsRedoing = UMXCommandService.IsRedoing,
                Root = command,
                Application = UMXCommandService.Application,
            };
            command.Execute(commandContext);
            RefreshCommand();
        }

        public void Undo()
        {
            UMXCommandContext commandContext = new UMXCommandContext()
            {
                Root = command,
                Application = UMXCommandService.Application,
            };
            command.Undo(commandContext);
            RefreshCommand();
        }

        public ICommand Command
        {
            get => command;
            set
            {
                // Assigning the same instance again does nothing. Otherwise the old key is removed
                // before the new one is added, so each wrapper keeps one entry.
                if (command != value)
                {
                    if (command != null)
                    {
                        CommandObjectByCommand.Remove(command);
                    }

                    command = value;
                    originalCommand = value;

                    if (command != null)
                    {
                        CommandObjectByCommand.Add(command, this);
                    }
                }
            }
        }

        private void OnEnable()
        {
            if (command != null)
            {
                // A wrapper loaded from serialized data re-registers its command here; Add throws
                // if that command is already a key.
                CommandObjectByCommand.Add(command, this);
            }
        }

        private void OnDisable()
        {
            if (command != null)
            {
                CommandObjectByCommand.Remove(command);
            }
        }

        private void RefreshCommand()
        {
            // Does nothing until deserialization makes command differ from the instance the setter
            // stored.
            if (originalCommand != null && command != null && originalCommand != command)
            {
                Copy(command, originalCommand);
            }
        }

        private static void Copy(ICommand sourceCommand, ICommand destCommand)
        {
            var bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            // Copies only fields marked SerializeField or SerializeReference on the source's
            // runtime type; GetFields does not return private fields declared in base classes.
            // Values are assigned as they are, so reference-typed fields end up shared by both
            // commands.
            var fields = sourceCommand.GetType().GetFields(bindingFlags).Where((item) => Attribute.GetCustomAttribute(item, typeof(SerializeField)) != null || Attribute.GetCustomAttribute(item, typeof(SerializeReference)) != null);
            foreach (var field in fields)
            {
                var value = field.GetValue(sourceCommand);
                field.SetValue(destCommand, value);
            }
        }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            // Points an existing registry entry for the deserialized command at this wrapper, then
            // syncs the original instance.
            if (command != null && CommandObjectByCommand.ContainsKey(command))
            {
                CommandObjectByCommand[command] = this;
            }
            RefreshCommand();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }
    }
}
