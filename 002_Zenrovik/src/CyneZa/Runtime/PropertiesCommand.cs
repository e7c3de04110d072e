/*
 * Base class for undoable commands that change a single property value, with subclasses supplying
 * GetValue and SetValue. Execute captures the old value once and then applies NewValue, and Undo
 * writes OldValue back. Unity cannot serialize the object-typed values directly, so the
 * serialization hooks convert them using PropertyType, which is itself stored as a type-name
 * string. UnityEngine.Object values go into object-reference fields, and all other values go into
 * strings through TypeUtility.
 */
using System;
using System.Text;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public abstract class PropertiesCommand : UMXCommand
    {
        /// <summary>
        /// Reads and writes propertyTypeName, so the type survives serialization as a string.
        /// </summary>
        [ValidationNotNull]
        public Type PropertyType
        {
            get
            {
                return TypeUtility.GetType(propertyTypeName);
            }
            set
            {
                propertyTypeName = TypeUtility.GetTypeName(value);
            }
        }

        [ValidationString(AllowEmpty = false)]
        [field: SerializeField]
        public string PropertyName { get; set; }

        public object NewValue { get; set; }

        /// <summary>
        /// DBNull marks "not captured yet", which keeps it distinct from a captured old value that
        /// is really null.
        /// </summary>
        public object OldValue { get; set; } = DBNull.Value;

        [SerializeField]
        string propertyTypeName = string.Empty;

        [SerializeField]
        private string oldValue;

        [SerializeField]
        private string newValue;

        [SerializeField]
        private UnityEngine.Object oldObject;

        [SerializeField]
        private UnityEngine.Object newObject;

        protected PropertiesCommand()
        {}

        protected abstract object GetValue();

        protected abstract void SetValue(object value);

        /// <summary>
        /// Applies and records a new value without touching OldValue, so a later undo still returns
        /// to the first captured value.
        /// </summary>
        public void UpdateValue(object newValue)
        {
            SetValue(newValue);
            NewValue = newValue;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            object tempNewValue = NewValue;
            // The current value is read only on the first execute; a redo keeps the originally
            // captured value.
            object tempOldValue = !(OldValue is DBNull) ? OldValue : GetValue();
            SetValue(tempNewValue);
            OldValue = tempOldValue;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            object tempOldValue = OldValue;
            SetValue(tempOldValue);
        }

        protected override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
            // Object-derived types are restored from the serialized reference, and every other
            // type is parsed back from its string.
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
            if (typeof(UnityEngine.Object).IsAssignableFrom(PropertyType))
            {
                // A value that is not a UnityEngine.Object becomes null through the as cast.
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
