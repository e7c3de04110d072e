/*
 * Supplies per-element values through IValueProvider. The abstract base asks a subclass for each
 * value. The generic class caches one value per element, made by a creator function.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Controls
{
    public abstract class ValueProvider : IValueProvider
    {
        protected abstract object OnCreateValue(UIElement element);

        object IValueProvider.GetValue(UIElement element)
        {
            return this.OnCreateValue(element);
        }
    }

    public class ValueProvider<T> : IValueProvider
    {
        private readonly Dictionary<UIElement, T> valueByElement = new Dictionary<UIElement, T>();
        private readonly Func<UIElement, T> creator;
        
        public ValueProvider()
            : this(element => Activator.CreateInstance<T>())
        { }
        public ValueProvider(Func<UIElement, T> creator)
        {
            this.creator = creator ?? throw new ArgumentNullException(nameof(creator));
        }

        /// <summary>
        /// The creator runs once per element; later calls return the cached value. The dictionary
        /// keeps every element it has seen as a key.
        /// </summary>
        protected virtual T OnCreateValue(UIElement element)
        {
            if (!valueByElement.ContainsKey(element))
            {
                T value = creator(element);
                valueByElement.Add(element, value);
            }

            return valueByElement[element];
        }

        object IValueProvider.GetValue(UIElement element)
        {
            return OnCreateValue(element);
        }
    }
}
