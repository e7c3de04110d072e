/*
 * Pairs a bound source path with a value to compare against, plus an optional source, source type
 * and value converter. Each framework element gets its own DataConditionItem, built from this
 * condition and sharing its settings.
 */
using Zenrovik.UModeler.UI.Data;
using System;
using System.Collections.Concurrent;

namespace Zenrovik.UModeler.UI
{
    public class DataCondition : ConditionBase
    {
        readonly string sourcePath;
        object source;
        SourceType sourceType;

        public DataCondition(string sourcePath, object value)
        {
            this.sourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));
            Value = value;
        }

        public object Source 
        {
            get => source;
            set { source = value; }
        }

        public SourceType SourceType
        {
            get => sourceType;
            set { sourceType = value; }
        }


        public IValueConverter ValueConverter { get; set; }

        public string SourcePath => sourcePath;
        /// <summary>
        /// Set only by the constructor, and it may be null.
        /// </summary>
        public object Value { get; }

        protected override ConditionItemBase CreateItem(FrameworkElement frameworkElement)
        {
            return new DataConditionItem(this, frameworkElement);
        }
    }
}
