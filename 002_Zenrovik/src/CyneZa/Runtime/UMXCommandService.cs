/*
 * Static undo/redo history over a list of UMXCommandObject wrappers with a CurrentIndex cursor.
 * Entries before the cursor are applied, and entries at or after it can be redone. Execute drops
 * the redo tail, inserts the new command at the cursor, runs it and advances. A transaction
 * instead puts a placeholder at the cursor and collects commands into it; commit moves past it and
 * rollback removes it. Initialize rebuilds the list from undo and redo name arrays, restoring
 * objects from a scene cache that Release may back up. Update replays redo or undo so that the
 * cursor matches each command's IsUndo flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.UI;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class UMXCommandService
    {
        /// <summary>
        /// Reentrancy guard: nesting a second scope throws, so Execute cannot run while another
        /// Execute is in progress.
        /// </summary>
        public class ExecutionScope : IDisposable
        {
            public ExecutionScope()
            {
                if (IsExecuting) throw new InvalidOperationException("UMXCommandService is executing.");

                IsExecuting = true;
            }

            public void Dispose()
            {
                if (!IsExecuting) throw new InvalidOperationException("UMXCommandService is not executing.");

                IsExecuting = false;
            }
        }

        public static string[] OldUndoItems => OldUndoItemsArena;

        public static string[] OldRedoItems => OldRedoItemsArena;

        public static event EventHandler<UMXCommandEventArgs> Undone;

        public static event EventHandler<UMXCommandExecutedEventArgs> Executed;

        public static event EventHandler<UMXCommandEventArgs> TransactionBegun;
        public static event EventHandler<UMXCommandEventArgs> TransactionEnded;
        public static event EventHandler<UMXCommandEventArgs> TransactionCancelled;

        public static event EventHandler<UMXCommandInitializedEventArgs> Initialized;
        public static event EventHandler<UMXCommandReleasedEventArgs> Released;

        /// <summary>
        /// Set during Sync replay. Execute checks IsUndoing and IsRedoing and refuses new commands
        /// while either is set.
        /// </summary>
        public static bool IsUndoing { get; internal set; }
        public static bool IsRedoing { get; private set; }
        public static bool IsExecuting { get; private set; }
        public static bool IsInitialized { get; private set; }
        /// <summary>
        /// A transaction is open from BeginTransaction until CommitTransaction or
        /// RollbackTransaction clears the field.
        /// </summary>
        public static bool IsTransactional => transaction != null;

        /// <summary>
        /// Maps each wrapper's unique name to the wrapper. Initialize resolves undo and redo item
        /// names through it.
        /// </summary>
        private static readonly Dictionary<string, UMXCommandObject> CommandObjectByName = new();
        private static readonly UMXCommandCollection CommandList = new UMXCommandCollection();
        private static string[] OldUndoItemsArena = new string[0];
        private static string[] OldRedoItemsArena = new string[0];

        public static object GetObject(ICommand command)
        {
            if (!IsInitialized) throw new InvalidOperationException(
                "'UMXCommandService' is not available because it is not initialized.");

            return UMXCommandObject.GetObject(command);
        }

        public static ICommand GetCommand(object obj)
        {
            if (!IsInitialized)
                throw new InvalidOperationException(
                    $"'{nameof(UMXCommandService)}' is not available because it is not initialized.");

            // Anything that is not a wrapper created by this service maps to null.
            if (obj is UMXCommandObject commandObject)
                return commandObject.Command;

            return null;
        }

        internal static List<UMXCommandObject> FindCommands(Predicate<ICommand> predicate)
        {
            var commandObjectList = new List<UMXCommandObject>();

            foreach (var e in CommandList)
                if (e is UMXCommandObject commandObject && predicate(commandObject.Command))
                    commandObjectList.Add(commandObject);

            return commandObjectList;
        }

        internal static void ClearObject(UMXCommandObject commandObject)
        {
            // Removing an entry before the cursor shifts the cursor back by one so it still points
            // at the same next item. For example, with the cursor at 3, removing index 1 moves it
            // to 2.
            var commandIndex = CommandList.IndexOf(commandObject);

            if (commandIndex != -1 && commandIndex < CommandList.Count)
            {
                if (commandIndex < CommandList.CurrentIndex)
                    CommandList.CurrentIndex--;

                CommandList.RemoveAt(commandIndex);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(commandIndex));
            }
        }

        public static void Execute(ICommand command)
        {
            if (!IsInitialized)
                throw new InvalidOperationException(
                    $"'{nameof(UMXCommandService)}' is not available because it is not initialized.");

            // IsRedoing and IsUndoing are set while Sync replays history, so a command started
            // from an event handler is rejected here.
            if (IsRedoing) throw new InvalidOperationException($"'{nameof(UMXCommandService)}' is executing.");

            if (IsUndoing) throw new InvalidOperationException($"'{nameof(UMXCommandService)}' is undoing.");

            if (command == null) throw new ArgumentNullException(nameof(command));

            // A command may join an open transaction only once.
            if (transaction != null && transaction.Contains(command))
                throw new ArgumentException($"'{command}' has already been executed.");

            using (new ExecutionScope())
            {
                if (transaction != null)
                {
                    // Inside a transaction the command runs with the transaction as root and is
                    // added to it, not to CommandList.
                    var commandContext = new UMXCommandContext { Root = transaction, Application = Application };

                    command.Execute(commandContext);
                    transaction.Add(command);
                }
                else
                {
                    var commandContext = new UMXCommandContext { Root = command, Application = Application };

                    var commandObject = CreateCommandObject(command);

                    // A new command discards every redoable entry at or after the cursor. For
                    // example, with the list [A,B,C] and the cursor at 1, B and C are removed.
                    for (var commandIndex = CommandList.Count - 1; commandIndex >= CommandList.CurrentIndex; commandIndex--)
                        CommandList.RemoveAt(commandIndex);

                    // The wrapper is inserted before the command runs and the cursor advances
                    // after, so it lands just behind the new cursor.
                    CommandList.Insert(CommandList.CurrentIndex, commandObject);

                    command.Execute(commandContext);

                    CommandList.CurrentIndex++;

                    CommandObjectByName[commandObject.name] = commandObject;
                    UMLogger.Debug($"command object: {commandObject.GetHashCode()}", "UMXCommandService");
                    InvokeExecutedEvent(commandObject, $"{command}");
                }
            }
        }

        /// <summary>
        /// Puts a placeholder wrapper for the transaction at the cursor without advancing it.
        /// Commit later advances past it, and rollback removes the entry at the cursor.
        /// </summary>
        public static ICommandTransaction BeginTransaction(string transactionName)
        {
            if (!IsInitialized)
                throw new InvalidOperationException(
                    $"'{nameof(UMXCommandService)}' is not available because it is not initialized.");

            if (UMXCommandService.transaction != null)
                throw new InvalidOperationException($"You can't start the transaction again because it's already started.");

            if (transactionName == null) throw new ArgumentNullException(nameof(transactionName));

            var transaction = new UMXCommandTransaction { Name = transactionName };

            var commandObject = CreateCommandObject(transaction);

            CommandList.Insert(CommandList.CurrentIndex, commandObject);

            CommandObjectByName[commandObject.name] = commandObject;

            UMXCommandService.transaction = transaction;
            UMXCommandService.transactionObject = commandObject;

            TransactionBegun?.Invoke(null, new UMXCommandEventArgs(commandObject, transactionName));

            return UMXCommandService.transaction;
        }

        public static UMXCommandCollection Commands => CommandList;
        internal static Zenrovik.UModeler.UI.Application Application { get; set; }

        /// <summary>
        /// Running suffix for wrapper names. Release backs it up and Initialize restores it, so
        /// names stay unique across reloads.
        /// </summary>
        private static int counter;
        private static UMXCommandTransaction transaction;
        private static UMXCommandObject transactionObject;

        private static UMXCommandObject CreateCommandObject(ICommand command)
        {
            var commandObject = ScriptableObject.CreateInstance<UMXCommandObject>();
            // The counter suffix keeps names distinct even when two commands have the same
            // ToString.
            commandObject.name = $"{command} [{counter++}]";

            commandObject.Command = command;

            CommandObjectByName[commandObject.name] = commandObject;

            return commandObject;
        }

        /// <summary>
        /// Looks up a wrapper by name and returns null for names with no wrapper, which Initialize
        /// then skips.
        /// </summary>
        private static object CreateCommandItem(int index, string item)
        {
            if (CommandObjectByName.TryGetValue(item, out var value))
                return value;

            return null;
        }

        /// <summary>
        /// Only the name mapping is dropped; the wrapper object itself is left as it is.
        /// </summary>
        private static void DisposeCommandItem(object obj)
        {
            if (obj is UMXCommandObject commandObject)
            {
                CommandObjectByName.Remove(commandObject.name);
            }
        }

        /// <summary>
        /// Replaces the stored undo and redo name arrays exposed through OldUndoItems and
        /// OldRedoItems.
        /// </summary>
        internal static void UpdateCommand(string[] undoItems, string[] redoItems)
        {
            OldUndoItemsArena = undoItems;
            OldRedoItemsArena = redoItems;
        }



        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static void Initialize(Zenrovik.UModeler.UI.Application application, string[] undoItems,
            string[] redoItems)
        {
            if (IsInitialized) throw new InvalidOperationException($"'{nameof(UMXCommandService)}' has already been initialized.");

            if (application == null) throw new ArgumentNullException(nameof(application));

            if (undoItems == null) throw new ArgumentNullException(nameof(undoItems));

            if (redoItems == null) throw new ArgumentNullException(nameof(redoItems));

            // A cache object left in the scene by Release(true) restores the counter and the
            // name-to-wrapper map before the names are resolved. The cache is then disposed.
            var cached = UnityEngine.Object.FindObjectsOfType<UMXCommandServiceCache>(true);

            if (cached != null && cached.Length > 0)
            {
                counter = cached[0].Counter;

                cached[0].Restore(CommandObjectByName);

                cached[0].Dispose();
            }

            // Undo items come first and the redo items follow in reverse. For example, undo [A,B]
            // and redo [D,C] give [A,B,C,D].
            var items = undoItems.Concat(redoItems.Reverse()).ToArray();

            var currentIndex = 0;

            for (var index = 0; index < items.Length; index++)
            {
                var item = items[index];

                var commandItem = CreateCommandItem(index, item);

                if (commandItem != null)
                {
                    CommandList.Add(commandItem);

                    // The cursor ends just after the last wrapper whose command is not marked
                    // undone. With [A,B,C,D] where only C and D are undone, it lands at 2.
                    if (commandItem is UMXCommandObject commandObject && !commandObject.Command.IsUndo)
                        currentIndex = CommandList.Count;
                }
            }

            Application = application;

            CommandList.CurrentIndex = currentIndex;

            IsInitialized = true;
            OldUndoItemsArena = undoItems;
            OldRedoItemsArena = redoItems;
            UMLogger.Debug("UMXCommandService.Initialize", "UMXCommandService");
            Initialized?.Invoke(null, new UMXCommandInitializedEventArgs(undoItems, redoItems));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static void Release(bool backup)
        {
            if (!IsInitialized)
                return;

            transaction?.Rollback();

            // The backup is taken before the list and map are cleared, because it is built from
            // them.
            if (backup)
                UMXCommandServiceCache.Create().Backup(counter, CommandList);

            UMXCommandObject.Clear();

            CommandObjectByName.Clear();

            CommandList.Clear();

            IsRedoing = false;
            IsUndoing = false;
            IsExecuting = false;
            IsInitialized = false;
            OldUndoItemsArena = new string[0];
            OldRedoItemsArena = new string[0];

            Application = null;
            UMLogger.Debug("UMXCommandService.Release", "UMXCommandService");
            Released?.Invoke(null, new UMXCommandReleasedEventArgs(backup));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal static void Update()
        {
            if (!IsInitialized) throw new InvalidOperationException(
                "'UMXCommandService' is not available because it is not initialized.");

            transaction?.Rollback();

            Sync();
        }

        /// <summary>
        /// Finishes the open transaction: the cursor moves past its placeholder and every entry
        /// after it is removed. For example, [A,T,B] with the cursor at 1 becomes [A,T] with the
        /// cursor at 2.
        /// </summary>
        internal static void CommitTransaction(UMXCommandTransaction transaction)
        {
            if (!IsInitialized)
                throw new InvalidOperationException(
                    $"'{nameof(UMXCommandService)}' is not available because it is not initialized.");

            // Only the transaction currently open may be committed.
            if (UMXCommandService.transaction == null || transaction != UMXCommandService.transaction) throw new InvalidOperationException();

            var commandObject = transactionObject;

            CommandList.CurrentIndex++;

            for (var i = CommandList.Count - 1; i >= CommandList.CurrentIndex; i--)
            {
                var item = CommandList[i];

                CommandList.RemoveAt(i);

                // Each removed redo entry also loses its name mapping.
                DisposeCommandItem(item);
            }

            transactionObject = null;
            UMXCommandService.transaction = null;

            UMLogger.Debug($"command object: {commandObject.GetHashCode()}", "UMXCommandService");
            TransactionEnded?.Invoke(null, new UMXCommandEventArgs(commandObject, transaction.Name));

            InvokeExecutedEvent(commandObject, transaction.Name);
        }

        internal static void RollbackTransaction(UMXCommandTransaction transaction)
        {
            if (!IsInitialized)
                throw new InvalidOperationException(
                    $"'{nameof(UMXCommandService)}' is not available because it is not initialized.");

            // Only the transaction currently open may be rolled back.
            if (UMXCommandService.transaction == null || transaction != UMXCommandService.transaction) throw new InvalidOperationException();

            var commandObject = transactionObject;

            CommandObjectByName.Remove(commandObject.name);

            // The placeholder still sits at the cursor, because BeginTransaction inserted it there
            // without advancing.
            CommandList.RemoveAt(CommandList.CurrentIndex);

            transactionObject = null;
            UMXCommandService.transaction.Dispose();
            UMXCommandService.transaction = null;

            TransactionCancelled?.Invoke(null, new UMXCommandEventArgs(commandObject, transaction.Name));
        }

        internal static void InvokeUndoneEvent(object commandObject, string commandName)
        {
            UMLogger.Debug($"undo: {commandObject}", "UMXCommand");
            Undone?.Invoke(null, new UMXCommandEventArgs(commandObject, commandName));
        }

        internal static void InvokeExecutedEvent(object commandObject, string commandName, bool isRedoing = false)
        {
            UMLogger.Debug($"executed: {commandObject}", "UMXCommand");
            Executed?.Invoke(null, new UMXCommandExecutedEventArgs(commandObject, commandName, isRedoing));
        }

        /// <summary>
        /// Walks a group depth-first and stops at the first modeler command whose modeler is not
        /// the active one. It makes that modeler active and selects its game object, then returns
        /// true so that enclosing groups stop too.
        /// </summary>
        private static bool GruopCommandActiveObject(UMXCommandGroup commandGroups)
        {
            foreach (var command in commandGroups.Commands)
            {
                UMXModelerCommandBase modelerCommand = command as UMXModelerCommandBase;

                if (modelerCommand != null)
                {
                    if (CyneZaEditableMeshEvents.ActiveCurrent != modelerCommand.GetModeler())
                    {
                        Zenrovik.UModeler.UI.Application.Current.SelectionActiveGameObject =
                            modelerCommand.GetModeler()?.gameObject;
                        CyneZaEditableMeshEvents.ActiveCurrent = modelerCommand.GetModeler();
                        return true;                        
                    }
                }
                else
                {
                    var childGroupCommand = command as UMXCommandGroup;
                    if (childGroupCommand != null)
                    {
                        if (GruopCommandActiveObject(childGroupCommand))
                            return true;
                    }
                }
            }

            return false;            
        }

        /// <summary>
        /// Before a command is replayed, makes its target modeler active and selected. For a group,
        /// the first differing modeler found inside it is used.
        /// </summary>
        private static void CommandActiveObject(UMXCommandObject commandObject)
        {
            UMXModelerCommandBase modelerCommand = commandObject.Command as UMXModelerCommandBase;
            if(modelerCommand != null)
            {
                if (CyneZaEditableMeshEvents.ActiveCurrent != modelerCommand.GetModeler())
                {
                    Zenrovik.UModeler.UI.Application.Current.SelectionActiveGameObject =
                        modelerCommand.GetModeler()?.gameObject;
                    CyneZaEditableMeshEvents.ActiveCurrent = modelerCommand.GetModeler();
                }
            }
            else
            {
                var gruopCommand = commandObject.Command as UMXCommandGroup;
                if(gruopCommand != null)
                {
                    GruopCommandActiveObject(gruopCommand);
                }
            }
        }

        /// <summary>
        /// Reconciles the cursor with each command's IsUndo flag. If the item at the cursor is not
        /// marked undone, it redoes forward. Otherwise, if the item before the cursor is marked
        /// undone, it undoes backward.
        /// </summary>
        private static void Sync()
        {
            var currentIndex = CommandList.CurrentIndex;
            var currentItem = CommandList.Current as UMXCommandObject;

            var previousIndex = CommandList.CurrentIndex - 1;
            // The cursor can be 0, which makes previousIndex -1, so the bounds check is needed.
            var previousItem = previousIndex < CommandList.Count && previousIndex >= 0
                ? CommandList[previousIndex] as UMXCommandObject
                : null;

            if (currentItem != null && !currentItem.Command.IsUndo)
            {
                IsRedoing = true;

                for (var index = currentIndex; index < CommandList.Count; index++)
                {
                    var item = CommandList[index];
                    var name = $"{item}";

                    // The redo run stops at the first entry that is not a wrapper or is marked
                    // undone.
                    if (item is not UMXCommandObject commandObject || commandObject.Command.IsUndo)
                    {
                        break;
                    }

                    CommandActiveObject(commandObject);

                    commandObject.Redo();

                    name = $"{commandObject.Command}";

                    InvokeExecutedEvent(item, name, true);

                    // The cursor advances after each redo, so an exception leaves it after the
                    // last entry that finished.
                    CommandList.CurrentIndex = index + 1;
                }

                IsRedoing = false;
            }
            else if (previousItem != null && previousItem.Command.IsUndo)
            {
                // Walks backward from the entry before the cursor and undoes entries while they
                // stay marked undone. The cursor is set to each entry's index as it goes.
                IsUndoing = true;

                for (var index = previousIndex; index >= 0; index--)
                {
                    var item = CommandList[index];
                    var name = $"{item}";

                    if (item is not UMXCommandObject commandObject || !commandObject.Command.IsUndo)
                    {
                        break;
                    }

                    CommandActiveObject(commandObject);

                    commandObject.Undo();

                    name = $"{commandObject.Command}";

                    InvokeUndoneEvent(item, name);

                    CommandList.CurrentIndex = index;
                }

                IsUndoing = false;
            }
        }
    }
}
