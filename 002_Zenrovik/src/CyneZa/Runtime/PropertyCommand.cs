/*
 * An undoable command that moves one property between two values through GetValue and SetValue,
 * which subclasses supply. OnExecute applies NewValue. On the first run it reads the live value
 * into OldValue, using DBNull as the "not yet captured" marker; later runs reuse the stored
 * OldValue. OnUndo writes OldValue back. For Unity serialization, each value is kept either as an
 * object reference, when PropertyType derives from UnityEngine.Object, or as a string converted by
 * TypeUtility. The values are rebuilt after deserialization, and PropertyType itself persists only
 * as a type-name string.
 */
using System;
using System.Text;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public abstract class PropertyCommand : UMXCommand
    {
        [SerializeField] private string oldValue;
        [SerializeField] private string newValue;
        [SerializeField] private UnityEngine.Object oldObject;
        [SerializeField] private UnityEngine.Object newObject;

        /// <summary>
        /// Backing store for PropertyType. It holds a name rather than a Type, so the type is
        /// resolved again on every PropertyType read.
        /// </summary>
        [SerializeField] private string propertyTypeName = string.Empty;

        [ValidationNotNull]
        public Type PropertyType
        {
            get => TypeUtility.GetType(propertyTypeName);
            set => propertyTypeName = TypeUtility.GetTypeName(value);
        }

        [ValidationString(AllowEmpty = false)]
        [field: SerializeField]
        public string PropertyName { get; set; }

        public object NewValue { get; set; }

        /// <summary>
        /// DBNull.Value marks that no old value has been captured yet. It stays distinct from null,
        /// which can be a real property value to restore.
        /// </summary>
        public object OldValue { get; set; } = DBNull.Value;

        protected PropertyCommand()
        {
        }

        protected abstract object GetValue();
        protected abstract void SetValue(object value);

        /// <summary>
        /// Applies the value immediately and records it as NewValue, but leaves OldValue alone. A
        /// later undo therefore still restores the value captured on the first execution.
        /// </summary>
        public virtual void UpdateValue(object newValue)
        {
            SetValue(newValue);
            NewValue = newValue;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The locals are named the reverse of their roles: "oldValue" is the value being
            // applied, and "newValue" is the value kept for undo.
            var oldValue = NewValue;
            // GetValue runs before SetValue, so the captured value is the one present before this
            // command changed anything. It is read only while OldValue still holds the DBNull
            // marker.
            var newValue = OldValue is System.DBNull ? GetValue() : OldValue;
            SetValue(oldValue);
            OldValue = newValue;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var value = OldValue;
            SetValue(value);
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Reference-type properties are restored from the object fields. All other types are
            // parsed back from the strings written in OnBeforeSerialize.
            if (typeof(UnityEngine.Object).IsAssignableFrom(PropertyType))
            {
                OldValue = oldObject;
            }
            else
            {
                OldValue = TypeUtility.GetValue(PropertyType, oldValue);
            }

            if (typeof(UnityEngine.Object).IsAssignableFrom(PropertyType))
            {
                NewValue = newObject;
            }
            else
            {
                NewValue = TypeUtility.GetValue(PropertyType, newValue);
            }
        }

        protected override void OnBeforeSerialize()
        {
            base.OnBeforeSerialize();
            // Mirrors OnAfterDeserialize. The same PropertyType test must pick the same storage on
            // both sides, or a value is written to one field and read from the other.
            if (typeof(UnityEngine.Object).IsAssignableFrom(PropertyType))
            {
                oldObject = OldValue as UnityEngine.Object;
            }
            else
            {
                oldValue = TypeUtility.GetString(PropertyType, OldValue);
            }

            if (typeof(UnityEngine.Object).IsAssignableFrom(PropertyType))
            {
                newObject = NewValue as UnityEngine.Object;
            }
            else
            {
                newValue = TypeUtility.GetString(PropertyType, NewValue);
            }
        }

        protected override void OnValidate()
        {
            base.OnValidate();
        }
    }
}
