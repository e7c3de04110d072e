/*
 * Per-element state of a DataTrigger. It builds a DataObject from the element and the trigger's
 * Source, SourceType and SourcePath, which reports value changes through a callback. The inherited
 * IsEqual flag is set at construction and again on every callback by comparing the current value
 * with the trigger's Value.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    internal class DataTriggerItem : TriggerItemBase
    {
        private readonly DataTrigger trigger;
        private readonly DataObject dataObject;
        private readonly FrameworkElement frameworkElement;

        public DataTriggerItem(DataTrigger trigger, FrameworkElement frameworkElement)
            : base(frameworkElement)
        {
            this.trigger = trigger;
            this.frameworkElement = frameworkElement;

            dataObject = new DataObject(frameworkElement,
                                            this.trigger.Source,
                                            this.trigger.SourceType,
                                            this.trigger.SourcePath,
                                            OnDataValueChanged);

            // object.Equals compares by value for boxed values, and two nulls count as equal. For
            // example, a value 3 and a trigger Value 3 give true.
            IsEqual = object.Equals(dataObject.Value, this.trigger.Value);
        }

        protected override void OnDispose()
        {
            // The DataObject is released before base cleanup, so no further change callbacks
            // update IsEqual.
            dataObject.Dispose();

            base.OnDispose();
        }

        public object Source
        {
            get
            {
                return dataObject.DataSource;
            }
        }

        private void OnDataValueChanged()
        {
            IsEqual = object.Equals(dataObject.Value, trigger.Value);
        }
    }
}
