/*
 * Evaluates one DataCondition against a framework element's bound data and keeps the base class's
 * IsEqual flag current. The constructor builds a DataObject from the condition's source settings
 * and hands it Test as a callback. It then calls Test once, so IsEqual holds a result before any
 * change arrives. OnDispose releases the DataObject before the base cleanup.
 */
using System;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    internal class DataConditionItem : ConditionItemBase
    {
        private readonly DataCondition condition;
        private readonly DataObject dataObject;

        public DataConditionItem( DataCondition condition, FrameworkElement frameworkElement ) : base( frameworkElement )
        {
            this.condition = condition;
            this.dataObject = new DataObject( frameworkElement, condition.Source, condition.SourceType, condition.SourcePath, Test );

            this.Test();
        }

        protected override void OnDispose()
        {
            this.dataObject.Dispose();
            base.OnDispose();
        }

        private void Test()
        {
            IsEqual = TestValue();
        }

        private bool TestValue()
        {
            // Example: a bound value of 3, a condition value of 3 and Inverse set to true give
            // false.
            bool equal = Equals( this.GetDataValue(), this.condition.Value );
            return this.condition.Inverse ? ( false == equal ) : equal;
        }

        private object GetDataValue()
        {
            object value = this.dataObject.Value;

            IValueConverter valueConverter = this.condition.ValueConverter;
            return valueConverter != null ? valueConverter.Convert( value, typeof( object ) ) : value;
        }
    }
}
