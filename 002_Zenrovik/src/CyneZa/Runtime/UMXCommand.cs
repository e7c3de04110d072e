/*
 * Base for undoable commands, entered only through the ICommand interface. Execute runs
 * validation, OnPreExecute, OnExecute and OnPostExecute, then raises Executed; Undo runs
 * OnPreUndo, OnUndo and OnPostUndo, then raises Undone. Each call is logged, with an indent when
 * the context's Root is another command such as a composite parent. The name and the undo flag are
 * serialized, and serialization callbacks are forwarded to overridable methods.
 */
using System;
using System.ComponentModel;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.Loggings;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public abstract class UMXCommand : ICommand, ISerializationCallbackReceiver
    {
        [SerializeField]
        string name = String.Empty;
        [SerializeField]
        bool IsUndo;

        protected abstract void OnExecute(UMXCommandContext commandContext);
        protected abstract void OnUndo(UMXCommandContext commandContext);

        public override String ToString()
        {
            // An empty name falls back to the runtime type name.
            return Name == String.Empty ? this.GetType().Name : Name;
        }
        /// <summary>
        /// Setting null throws, so the name is never null.
        /// </summary>
        [ReadOnly(true), Browsable(false)]
        public String Name { get => name; set => name = value ?? throw new ArgumentNullException("value"); }
        bool ICommand.IsUndo { get => IsUndo; set => IsUndo = value; }

        public event EventHandler Executed;
        public event EventHandler Undone;

        protected virtual void OnExecuted(EventArgs e)
        {
            Executed?.Invoke(this, e);
        }

        protected virtual void OnUndone(EventArgs e)
        {
            Undone?.Invoke(this, e);
        }

        protected virtual void OnPreExecute()
        { }
        protected virtual void OnPostExecute(UMXCommandContext commandContext)
        { }
        protected virtual void OnPreUndo()
        { }
        /// <summary>
        /// Internal, so only code in this assembly can override it.
        /// </summary>
        internal virtual void OnPostUndo()
        { }

        protected virtual void OnValidate()
        { }

        void Execute(UMXCommandContext commandContext)
        {
            var indent = (commandContext.Root == this) ? String.Empty : "    ";
            UMLogger.Debug($"execute: {indent}{GetType()}", "UMXCommandService");
            // Validation comes first; if it throws, none of the execute hooks or the Executed
            // event run. Undo does no validation.
            Validate();
            OnPreExecute();
            OnExecute(commandContext);
            OnPostExecute(commandContext);
            OnExecuted(EventArgs.Empty);
        }

        void Undo(UMXCommandContext commandContext)
        {
            var indent = (commandContext.Root == this) ? String.Empty : "    ";
            UMLogger.Debug($"undo: {indent}{GetType()}", "UMXCommandService");
            OnPreUndo();
            OnUndo(commandContext);
            OnPostUndo();
            OnUndone(EventArgs.Empty);
        }

        /// <summary>
        /// Attribute-driven checks on this instance run before the subclass's own OnValidate.
        /// </summary>
        void Validate()
        {
            ValidationAttributeCollection.ValidateByInstance(this);
            this.OnValidate();
        }

        void ICommand.Execute(UMXCommandContext commandContext)
        {
            Execute(commandContext);
        }

        void ICommand.Undo(UMXCommandContext commandContext)
        {
            Undo(commandContext);
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            OnBeforeSerialize();
        }

        protected virtual void OnBeforeSerialize()
        { }

        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            OnAfterDeserialize();
        }

        protected virtual void OnAfterDeserialize()
        { }
    }
}
