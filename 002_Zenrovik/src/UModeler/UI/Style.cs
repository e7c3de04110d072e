/*
 * Holds property setters, triggers and resources for framework elements, optionally layered over a
 * base style. While anything references the style, its Setters and Triggers are locked and merged
 * with the base style's into arrays that Attach applies and Detach removes. When the count returns
 * to zero, the arrays are emptied and the collections unlocked. A theme change re-applies the
 * style to every attached element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
    public sealed class Style
    {
        #region Public Static Properties
        
        /// <summary>
        /// Shared zero-length arrays used while the style is unreferenced, so the loops in Attach
        /// and Detach need no null checks.
        /// </summary>
        private static readonly UIElementPropertySetter[] emptySetters = new UIElementPropertySetter[0];
        private static readonly TriggerBase[] emptyTriggers = new TriggerBase[0];
        
        public static Style Empty { get; } = new Style();

        #endregion
        /// <summary>
        /// Private token passed to the collections' constructors and to their Lock and Unlock
        /// calls.
        /// </summary>
        private readonly object key = new object();

        private string name = string.Empty;

        private HashSet<FrameworkElement> elements = new HashSet<FrameworkElement>();

        private UIElementPropertySetter[] setters = emptySetters;

        private TriggerBase[] triggers = emptyTriggers;

        /// <summary>
        /// Reference count: one for each Attach and one for each derived style built on this style;
        /// the merged arrays exist only while the count is above zero.
        /// </summary>
        private int reference;
        
        public Style()
            : this(typeof(FrameworkElement))
        {
        }
        #region Public Properties

        public Type ElementType { get; } = typeof(FrameworkElement);

        #endregion

        #region Constructors

        public Style(Type elementType)
        {
            ElementType = elementType ?? throw new ArgumentNullException("elementType");

            Setters = new SetterCollection(elementType, key, new[] { FrameworkElement.StyleProperty });
            Triggers = new TriggerCollection(elementType, key);
            Resources = new ResourceDictionary(this);

            RenderTheme.Changed += RenderTheme_Changed;
        }

        /// <summary>
        /// Building a derived style takes a reference on the base style, which keeps the base's
        /// merged arrays filled so BaseSetters and BaseTriggers return real data.
        /// </summary>
        public Style(Style baseStyle, Type elementType)
        {
            BaseStyle = baseStyle ?? throw new ArgumentNullException("baseStyle");
            ElementType = elementType ?? throw new ArgumentNullException("elementType");

            Setters = new SetterCollection(elementType, key, new[] { FrameworkElement.StyleProperty });
            Triggers = new TriggerCollection(elementType, key);
            Resources = new ResourceDictionary(this);

            BaseStyle.IncreaseReference();

            RenderTheme.Changed += RenderTheme_Changed;
        }

        #endregion

        #region Public Methods

        public override string ToString()
        {
            if (Name == string.Empty)
                return base.ToString();
            
            return string.Format("{0}: {1}", Name, ElementType);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Checks each style from this one up the BaseStyle chain, first its own Resources and then
        /// the static resources registered for its runtime type; the first hit wins. Null means no
        /// style had the key, though a stored null value gives the same result.
        /// </summary>
        public object FindResource(object key)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            
            var style = this;
            while (style != null)
            {
                if (style.Resources.ContainsKey(key))
                    return style.Resources[key];
                
                if (ResourceDictionaryUtility.ContainsKey(style.GetType(), key))
                    return ResourceDictionaryUtility.FindResource(style.GetType(), key);
                
                style = style.BaseStyle;
            }
            
            return null;
        }

        #endregion

        #region Public Properties

        public SetterCollection Setters { get; }

        public TriggerCollection Triggers { get; }

        public Style BaseStyle { get; }

        public ResourceDictionary Resources { get; }

        public string Name
        {
            get { return name; }
            set { name = value ?? throw new ArgumentNullException("value"); }
        }

        /// <summary>
        /// Write-only shorthand: style[property] = value appends a setter to Setters.
        /// </summary>
        public object this[UIElementProperty property]
        {
            set { Setters.Add(new UIElementPropertySetter(property, value)); }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// The reference is taken first, so the first attach builds the merged arrays before they
        /// are applied.
        /// </summary>
        internal void Attach(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
                throw new ArgumentNullException("frameworkElement");

            IncreaseReference();

            foreach (UIElementPropertySetter setter in setters)
                frameworkElement.AddPropertySetter(setter);

            foreach (TriggerBase trigger in triggers)
                trigger.Attach(frameworkElement);

            elements.Add(frameworkElement);
        }

        /// <summary>
        /// Undoes Attach in reverse order, triggers before setters, and drops the reference last,
        /// so removal uses the same arrays that were applied.
        /// </summary>
        internal void Detach(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
                throw new ArgumentNullException("frameworkElement");

            foreach (TriggerBase trigger in triggers)
                trigger.Detach(frameworkElement);

            foreach (UIElementPropertySetter setter in setters)
                frameworkElement.RemovePropertySetter(setter);

            elements.Remove(frameworkElement);

            DecreaseReference();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Own setters come first, and a base setter is kept only if no earlier setter targets its
        /// property. For example, own {Padding} and base {Padding, Background} give [own Padding,
        /// base Background]. Each own setter's Order is set to int.MinValue.
        /// </summary>
        private static UIElementPropertySetter[] ConcatSetters(UIElementPropertySetter[] baseSetters,
            SetterCollection setters)
        {
            int capacity = baseSetters.Length + setters.Count;
            HashSet<UIElementProperty> propertySet = new HashSet<UIElementProperty>();
            List<UIElementPropertySetter> setterList = new List<UIElementPropertySetter>(capacity);

            foreach (UIElementPropertySetter setter in setters)
            {
                propertySet.Add(setter.Property);
                setterList.Add(setter);

                setter.Order = int.MinValue;
            }

            foreach (UIElementPropertySetter baseSetter in baseSetters)
            {
                if (propertySet.Contains(baseSetter.Property) == false)
                {
                    propertySet.Add(baseSetter.Property);
                    setterList.Add(baseSetter);
                }
            }

            return setterList.ToArray();
        }

        /// <summary>
        /// Base triggers stay at the front and own triggers follow, numbered from the base count:
        /// with 2 base and 3 own triggers, the own ones get Order 2, 3 and 4.
        /// </summary>
        private static TriggerBase[] ConcatTriggers(TriggerBase[] baseTriggers, TriggerCollection triggers)
        {
            List<TriggerBase> triggerList = new List<TriggerBase>(baseTriggers.Length + triggers.Count);

            int order = baseTriggers.Length;
            foreach (TriggerBase trigger in baseTriggers)
                triggerList.Add(trigger);

            foreach (TriggerBase trigger in triggers)
            {
                triggerList.Add(trigger);
                trigger.Order = order++;
            }

            return triggerList.ToArray();
        }

        /// <summary>
        /// Iterates over a copy because Detach and Attach change elements. If the count drops to
        /// zero between the two calls, the arrays are rebuilt from the current collections.
        /// </summary>
        private void RenderTheme_Changed(object sender, EventArgs e)
        {
            foreach (FrameworkElement element in elements.ToArray())
            {
                Detach(element);
                Attach(element);
            }
        }

        /// <summary>
        /// Only the change from 0 to 1 locks the collections and builds the merged arrays from the
        /// base style's arrays at that moment; later references reuse them.
        /// </summary>
        private void IncreaseReference()
        {
            if (reference == 0)
            {
                Setters.Lock(key);
                Triggers.Lock(key);

                setters = ConcatSetters(BaseSetters, Setters);
                triggers = ConcatTriggers(BaseTriggers, Triggers);
            }

            reference++;
        }

        /// <summary>
        /// The change from 1 to 0 drops the merged arrays and unlocks both collections.
        /// </summary>
        private void DecreaseReference()
        {
            reference--;
            if (reference == 0)
            {
                setters = emptySetters;
                triggers = emptyTriggers;

                Setters.Unlock(key);
                Triggers.Unlock(key);
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Return the base style's merged arrays, or empty arrays when there is no base style.
        /// </summary>
        private UIElementPropertySetter[] BaseSetters => BaseStyle?.setters ?? emptySetters;

        private TriggerBase[] BaseTriggers => BaseStyle?.triggers ?? emptyTriggers;

        #endregion
    }
}
