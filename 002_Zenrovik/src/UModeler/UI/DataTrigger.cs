/*
 * Trigger configuration that becomes active when a value reached through a source path equals
 * Value. It holds the path, the expected value and an optional Source and SourceType. Attaching it
 * to an element creates a DataTriggerItem that does the actual reading and comparison. Source and
 * SourceType are read when an item is created, so setting them later does not change items already
 * attached.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    public sealed class DataTrigger : TriggerBase
    {
        private readonly string sourcePath;

        private object source;
        private SourceType sourceType;

        public DataTrigger(string sourcePath, object value)
        {
            // The path is required; the constructor throws at once on null.
            this.sourcePath = sourcePath ?? throw new System.ArgumentNullException(nameof(sourcePath));

            Value = value;
        }

        public object Source
        {
            get
            {
                return source;
            }
            set
            {
                source = value;
            }
        }

        public SourceType SourceType
        {
            get
            {
                return sourceType;
            }
            set
            {
                sourceType = value;
            }
        }

        public string SourcePath
        {
            get
            {
                return sourcePath;
            }
        }

        public object Value
        {
            get;
        }

        protected override TriggerItemBase OnAttach(FrameworkElement frameworkElement)
        {
            return new DataTriggerItem(this, frameworkElement);
        }

        protected override void OnDetach(FrameworkElement frameworkElement, TriggerItemBase triggerItem)
        {
        }
    }
}
