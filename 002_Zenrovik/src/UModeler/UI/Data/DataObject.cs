/*
 * Watches a value reached through a source path from a data source chosen by SourceType, and calls
 * a callback whenever anything along that path changes. GetDataSource resolves the source,
 * UpdateDataSource reads the value, and AttachEventHandler places one proxy on each notifying
 * object along the path. Every relevant change runs the same cycle: drop all proxies, re-resolve
 * the source and value, call the action, then attach fresh proxies, because the objects along the
 * path may have been replaced. Dispose removes the proxies and the element subscriptions, and
 * writes through Value go straight into the resolved source.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.UI.Data
{
    class DataObject : System.IDisposable
    {
        private readonly UIElement element;
        private readonly FrameworkElement frameworkElement;
        private readonly object source;
        private readonly SourceType sourceType;
        private readonly string sourcePath;
        private readonly object[] sourcePaths;
        private readonly System.Action action;
        /// <summary>
        /// When set, a path that does not fully resolve yields DBNull and no subscriptions, rather
        /// than being read and watched regardless.
        /// </summary>
        private readonly bool isLenient;

        /// <summary>
        /// The element's DataContext, used by the default case of GetDataSource when no explicit
        /// source was given.
        /// </summary>
        private object dataContext;
        /// <summary>
        /// Cached result of the ancestor search. Unloaded clears it, so the next Loaded searches
        /// again.
        /// </summary>
        private FrameworkElement ancestorSource;
        private object dataSource;

        public DataObject(UIElement element, object source, SourceType sourceType, string sourcePath, System.Action action)
          : this(element, source, sourceType, sourcePath, action, false)
        {
        }

        public DataObject(UIElement element, object source, SourceType sourceType, string sourcePath, System.Action action, bool isLenient)
        {
            // Validation runs before any field is set, so a rejected argument leaves no event
            // subscriptions behind.
            Validate(element, source, sourceType, sourcePath, action);

            this.element = element;
            this.frameworkElement = element as FrameworkElement;
            this.source = source;
            this.sourceType = sourceType;
            this.sourcePath = sourcePath;
            this.sourcePaths = BindingUtility.SplitSourcePath(sourcePath);
            this.action = action;
            this.isLenient = isLenient;

            if (this.frameworkElement != null)
            {
                // With no explicit source, Self and Instance bindings keep a copy of the element's
                // DataContext and re-run the cycle when it changes.
                if ((this.sourceType == SourceType.Self || this.sourceType == SourceType.Instance) && this.source == null)
                {
                    this.frameworkElement.DataContextChanged += FrameworkElement_DataContextChanged;
                    dataContext = this.frameworkElement.DataContext;
                }

                // Ancestor and TemplatedParent depend on the element's place in the visual tree,
                // so they re-resolve on Loaded and drop the cached ancestor on Unloaded.
                if (this.sourceType == SourceType.Ancestor || this.sourceType == SourceType.TemplatedParent)
                {
                    this.frameworkElement.Loaded += FrameworkElement_Loaded;
                    this.frameworkElement.Unloaded += FrameworkElement_Unloaded;
                }
            }

            // The constructor reads the initial value and attaches proxies but does not call
            // action.
            UpdateDataSource();
            AttachEventHandler();
        }

        private void UpdateDataSource()
        {
            dataSource = GetDataSource();
            // Lenient mode verifies the path first. Otherwise a path that cannot be walked can
            // throw from GetValue, for example an attached property on a non-UIElement.
            value = (!isLenient || BindingUtility.Verify(dataSource, sourcePaths))
                ? BindingUtility.GetValue(dataSource, sourcePaths) : System.DBNull.Value;
        }
        private void Validate(UIElement element, object source, SourceType sourceType, string sourcePath, System.Action action)
        {
            if (element == null)
            {
                throw new System.ArgumentNullException("element");
            }

            // Ancestor needs a Type deriving from FrameworkElement to search for, and Static needs
            // a Type for which IsStaticClass() is true; anything else throws ArgumentException for
            // source.
            if (sourceType == SourceType.Ancestor && !(source is System.Type))
            {
                throw new System.ArgumentException(string.Format("'{0}.{1}' 을(를) 사용할 경우 '{2} 값은 '{3}' 으로 지정되야 합니다.'",
                    nameof(SourceType), nameof(SourceType.Ancestor), nameof(source), typeof(System.Type)), "source");
            }

            if (sourceType == SourceType.Ancestor && source is System.Type)
            {
                var type = source as System.Type;

                if (!typeof(FrameworkElement).IsAssignableFrom(type))
                {
                    throw new System.ArgumentException(string.Format("'{0}' 은(는) '{1}' 에서 상속된 타입 이여야만 합니다.'", source, typeof(FrameworkElement)), "source");
                }
            }

            if (sourceType == SourceType.Static && (!(source is System.Type)))
            {
                throw new System.ArgumentException(string.Format("'{0}.{1}' 을(를) 사용할 경우 '{2} 값은 '{3}' 으로 지정되야 합니다.'",
                    nameof(SourceType), nameof(SourceType.Static), nameof(source), typeof(System.Type)), "source");
            }

            if (sourceType == SourceType.Static && source is System.Type)
            {
                var type = source as System.Type;

                if (!type.IsStaticClass())
                {
                    throw new System.ArgumentException(string.Format("Argument '{0}' must be static.", source), "source");
                }
            }
        }

        private object GetDataSource()
        {
            switch (sourceType)
            {
                case SourceType.Self:
                    return element;
                case SourceType.Ancestor:
                    // The search runs from the element's visual parent upward and keeps the first
                    // ancestor assignable to the requested type. If none is found, the result
                    // stays null and the search repeats on the next call.
                    if (ancestorSource == null)
                    {
                        // This local shadows the field and holds the Type to search for; Validate
                        // has already checked that it derives from FrameworkElement.
                        var sourceType = source as System.Type;

                        for (var parent = frameworkElement?.VisualParent; parent != null; parent = parent.VisualParent)
                        {
                            if (sourceType.IsAssignableFrom(parent.GetType()))
                            {
                                ancestorSource = parent;
                                break;
                            }
                        }
                    }

                    return ancestorSource;
                case SourceType.TemplatedParent:
                    return frameworkElement?.TemplatedParent;
                case SourceType.Static:
                    // A Type as data source turns the first path segment into a static property
                    // lookup.
                    return source as System.Type;
                default:
                    // Instance, and any other value, use the explicit source if one was given,
                    // else the DataContext.
                    return source ?? dataContext;
            }
        }

        /// <summary>
        /// False while the value is DBNull, meaning the path did not resolve or there was no
        /// source.
        /// </summary>
        public bool IsValid => !(value is System.DBNull);

        private object value = System.DBNull.Value;
        public object Value
        {
            get { return value; }
            // Writes through the path into the current data source. The getter keeps returning the
            // cached value until the next refresh cycle re-reads it.
            set { BindingUtility.SetValue(dataSource, sourcePaths, value); }
        }

        public object DataSource => dataSource;

        /// <summary>
        /// Holds the proxies that AttachEventHandler creates; DetachEventHandler disposes and
        /// clears them all.
        /// </summary>
        private readonly System.Collections.Generic.List<object> objectList = new System.Collections.Generic.List<object>();

        private void DetachEventHandler()
        {
            // Disposes the proxies in reverse order of creation, unsubscribing each one.
            for (var i = objectList.Count - 1; i >= 0; i--)
            {
                switch (objectList[i])
                {
                    case StaticTypeProxy propertyChangedProxy:
                        propertyChangedProxy.Dispose();
                        break;

                    case NotifyPropertyProxy notifyableProxy:
                        notifyableProxy.Dispose();
                        break;

                    case UIElementPropertyProxy uiElementPropertyProxy:
                        uiElementPropertyProxy.Dispose();
                        break;
                }
            }

            objectList.Clear();
        }

        private void AttachEventHandler()
        {
            // Without a data source, or in lenient mode with an unresolved path, nothing is
            // watched, so only DataContextChanged or Loaded can start a new cycle.
            if (dataSource == null)
            {
                return;
            }

            if (isLenient)
            {
                if (BindingUtility.Verify(dataSource, sourcePaths) == false)
                {
                    return;
                }
            }

            try
            {
                foreach (var tuple in BindingUtility.GetItems(dataSource, sourcePaths))
                {
                    var instance = tuple.Item1;
                    var item = tuple.Item2;

                    // The Type test comes first, so a static source is watched through its
                    // type-level change event.
                    if (instance is System.Type)
                    {
                        objectList.Add(new StaticTypeProxy(this, (System.Type)instance, item));
                    }
                    else if (instance is System.ComponentModel.INotifyPropertyChanged)
                    {
                        objectList.Add(new NotifyPropertyProxy(this, (System.ComponentModel.INotifyPropertyChanged)instance, item));
                    }
                    else if (instance is UIElement)
                    {
                        objectList.Add(new UIElementPropertyProxy(this, (UIElement)instance, item));
                    }
                }
            }
            catch (BindingSourceNotFoundException ex)
            {
                // A first segment that is missing on the source is logged with the element, its
                // templated parent, the source, the path and the ancestor chain, then swallowed,
                // leaving no proxies. The chain is listed root first, each level indented four
                // more spaces: the root at 4, its child at 8, the element at 12.
                var stringBuilder = new StringBuilder();
                var ancestors = new List<FrameworkElement>(10);

                for (var parent = frameworkElement; parent != null; parent = parent.VisualParent)
                {
                    ancestors.Insert(0, parent);
                }

                stringBuilder.AppendLine(ex.Message);
                stringBuilder.AppendLine(string.Format("Element: {0}", frameworkElement ?? element));
                stringBuilder.AppendLine(string.Format("TemplatedParent: {0}", frameworkElement?.TemplatedParent));
                stringBuilder.AppendLine(string.Format("Source: {0}", ex.Source));
                stringBuilder.AppendLine(string.Format("Path: {0}", ex.Path));

                if (ancestors.Any())
                {
                    stringBuilder.AppendLine("Ancestors");
                    for (int i = 0; i < ancestors.Count; i++)
                    {
                        var indent = string.Empty.PadRight((i + 1) * 4, ' ');
                        stringBuilder.AppendLine(string.Format("{0}{1}", indent, ancestors[i]));
                    }
                }

                UMLogger.Error(stringBuilder.ToString(), "UI");
            }
        }

        private void InvokeAction()
        {
            // The value is refreshed before action runs, so the callback sees the new Value and
            // IsValid.
            UpdateDataSource();

            action();
        }

        private void FrameworkElement_DataContextChanged(object sender, System.EventArgs e)
        {
            DetachEventHandler();

            // The handler is removed while action runs, so a DataContext change made by the action
            // does not re-enter this handler in the middle of the cycle.
            frameworkElement.DataContextChanged -= FrameworkElement_DataContextChanged;

            dataContext = frameworkElement.DataContext;

            UpdateDataSource();

            action();

            frameworkElement.DataContextChanged += FrameworkElement_DataContextChanged;

            AttachEventHandler();
        }

        private void FrameworkElement_Loaded(object sender, UIElementEventArgs args)
        {
            object lastDataSource = dataSource;

            UpdateDataSource();

            // Only a changed source re-runs the cycle, so reloading an element under the same
            // ancestor or templated parent does not call action again.
            if (!object.Equals(dataSource, lastDataSource))
            {
                DetachEventHandler();
                InvokeAction();
                AttachEventHandler();
            }
        }

        private void FrameworkElement_Unloaded(object sender, UIElementEventArgs args)
        {
            ancestorSource = null;
        }

        /// <summary>
        /// Undoes exactly the subscriptions the constructor made, using the same conditions.
        /// </summary>
        public void Dispose()
        {
            DetachEventHandler();

            if (frameworkElement != null)
            {
                if ((this.sourceType == SourceType.Self || this.sourceType == SourceType.Instance) && this.source == null)
                {
                    this.frameworkElement.DataContextChanged -= FrameworkElement_DataContextChanged;
                    dataContext = null;
                }

                if (this.sourceType == SourceType.Ancestor || this.sourceType == SourceType.TemplatedParent)
                {
                    this.frameworkElement.Loaded -= FrameworkElement_Loaded;
                    this.frameworkElement.Unloaded -= FrameworkElement_Unloaded;
                }
            }
        }

        /// <summary>
        /// Watches a type-level property-changed event through UMUtility for one segment of a
        /// static path.
        /// </summary>
        private class StaticTypeProxy : System.IDisposable
        {
            private readonly DataObject dataObject;
            private readonly System.Type staticType;
            private readonly object item;

            public StaticTypeProxy(DataObject dataObject, System.Type staticType, object item)
            {
                this.dataObject = dataObject ?? throw new System.ArgumentNullException("dataObject");
                this.staticType = staticType ?? throw new System.ArgumentNullException("staticType");
                this.item = item ?? throw new System.ArgumentNullException("item");

                UMUtility.AttachPropertyChangedEvent(staticType, StaticType_PropertyChanged);
            }

            public void Dispose()
            {
                UMUtility.DetachPropertyChangedEvent(staticType, StaticType_PropertyChanged);
            }

            private void StaticType_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                // A matching property name, or an empty name standing for all properties, triggers
                // the full refresh cycle; other names are ignored.
                if (item is string name && name == e.PropertyName)
                {
                    dataObject.DetachEventHandler();
                    dataObject.InvokeAction();
                    dataObject.AttachEventHandler();
                }
                else if (e.PropertyName == string.Empty)
                {
                    dataObject.DetachEventHandler();
                    dataObject.InvokeAction();
                    dataObject.AttachEventHandler();
                }
            }
        }

        /// <summary>
        /// Applies the same filtering as the static proxy, but on an INotifyPropertyChanged
        /// instance.
        /// </summary>
        private class NotifyPropertyProxy : System.IDisposable
        {
            private readonly DataObject dataObject;
            private readonly System.ComponentModel.INotifyPropertyChanged notifyPropertyChanged;
            private readonly object item;

            public NotifyPropertyProxy(DataObject dataObject, System.ComponentModel.INotifyPropertyChanged notifyPropertyChanged, object item)
            {
                this.dataObject = dataObject ?? throw new System.ArgumentNullException("dataObject");
                this.notifyPropertyChanged = notifyPropertyChanged ?? throw new System.ArgumentNullException("notifyPropertyChanged");
                this.item = item ?? throw new System.ArgumentNullException("item");

                this.notifyPropertyChanged.PropertyChanged += NotifyableObject_PropertyChanged;
            }

            public void Dispose()
            {
                notifyPropertyChanged.PropertyChanged -= NotifyableObject_PropertyChanged;
            }

            private void NotifyableObject_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (item is string name && name == e.PropertyName)
                {
                    dataObject.DetachEventHandler();
                    dataObject.InvokeAction();
                    dataObject.AttachEventHandler();
                }
                else if (e.PropertyName == string.Empty)
                {
                    dataObject.DetachEventHandler();
                    dataObject.InvokeAction();
                    dataObject.AttachEventHandler();
                }
            }
        }

        private class UIElementPropertyProxy : System.IDisposable
        {
            private readonly DataObject dataObject;
            private readonly UIElement element;
            private readonly object item;

            public UIElementPropertyProxy(DataObject dataObject, UIElement element, object item)
            {
                this.dataObject = dataObject ?? throw new System.ArgumentNullException("dataObject");
                this.element = element ?? throw new System.ArgumentNullException("element");
                this.item = item ?? throw new System.ArgumentNullException("item");

                this.element.PropertyChanged += UIElement_PropertyChanged;
            }

            public void Dispose()
            {
                element.PropertyChanged -= UIElement_PropertyChanged;
            }

            private void UIElement_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
            {
                // For an attached-property segment, any property change on the element triggers
                // the cycle, because the event is not filtered by property here; a named segment
                // needs a matching PropertyName.
                if (item is UIElementProperty)
                {
                    dataObject.DetachEventHandler();
                    dataObject.InvokeAction();
                    dataObject.AttachEventHandler();
                }
                else if (item is string && (string)item == e.PropertyName)
                {
                    dataObject.DetachEventHandler();
                    dataObject.InvokeAction();
                    dataObject.AttachEventHandler();
                }
            }
        }
    }
}
