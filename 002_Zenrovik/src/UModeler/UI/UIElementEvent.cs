/*
 * Defines named element events and dispatches them to two sets of handlers. Register creates an
 * event for an element type and records it in a per-type collection. Instance handlers, added with
 * AddHandler, live in each event's own table keyed by element. Class handlers, added with
 * SubscribeEvent, live in a static table keyed by event and apply to every element. Invoke calls
 * the element's instance handlers first, then the class handlers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    using Data;

    public class UIElementEvent
    {
        #region Private Fields

        /// <summary>
        /// One collection of registered events per element type, shared across all instances and
        /// created on the first registration for that type.
        /// </summary>
        private static readonly Dictionary<Type, UIElementEventCollection> eventsByType = new Dictionary<Type, UIElementEventCollection>();

        /// <summary>
        /// Entries are stored as object because plain and generic handler delegates share the same
        /// list.
        /// </summary>
        private readonly Dictionary<UIElement, List<object>> handlersByInstance = new Dictionary<UIElement, List<object>>();

        /// <summary>
        /// Keyed by the event object itself, so each registered event has its own set of class
        /// handlers.
        /// </summary>
        private static readonly Dictionary<UIElementEvent, UIElementEventHandlerCollection> handlersByEvent = new Dictionary<UIElementEvent, UIElementEventHandlerCollection>();

        #endregion

        #region Private Constructors

        private UIElementEvent(Type elementType,
                               string eventName)
        {
            this.ElementType = elementType;
            this.EventName = eventName;
        }

        #endregion

        #region Public Methods/Operators/Extensions

        /// <summary>
        /// Each call makes a new event object, even for a name already registered for the type;
        /// callers must keep the returned instance, because handlers are looked up by that
        /// instance.
        /// </summary>
        public static UIElementEvent Register(Type elementType,
                                              string eventName)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException("elementType");
            }

            if (eventName == null)
            {
                throw new ArgumentNullException("eventName");
            }

            if (eventName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", "eventName");
            }

            if (!eventsByType.ContainsKey(elementType))
            {
                eventsByType.Add(elementType, new UIElementEventCollection(elementType));
            }

            var routedEventCollection = eventsByType[elementType];
            var routedEvent = new UIElementEvent(elementType, eventName);
            routedEventCollection.Add(routedEvent);
            return routedEvent;
        }

        public static void SubscribeEvent(UIElementEvent @event, UIElementEventHandler handler)
        {
            SubscribeEvent(@event, handler, false);
        }

        /// <summary>
        /// handledEventsToo is stored alongside the handler in the collection for this event, which
        /// is created on the first subscription.
        /// </summary>
        public static void SubscribeEvent(UIElementEvent @event, UIElementEventHandler handler, bool handledEventsToo)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            if (!handlersByEvent.ContainsKey(@event))
            {
                handlersByEvent.Add(@event, new UIElementEventHandlerCollection());
            }

            handlersByEvent[@event].Add(handler, handledEventsToo);
        }

        public static void UnsubscribeEvent(UIElementEvent @event, UIElementEventHandler handler)
        {
            if (@event == null)
            {
                throw new ArgumentNullException("event");
            }

            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Unsubscribing from an event that has no class handlers does nothing.
            if (handlersByEvent.ContainsKey(@event))
            {
                handlersByEvent[@event].Remove(handler);
            }
        }

        #endregion

        #region Public Property/Indexer

        public Type ElementType { get; }

        public string EventName { get; }

        internal string FullName
        {
            get
            {
                return this.ElementType.FullName + "." + this.EventName;
            }
        }

        #endregion

        #region Internal Methods/Operators/Extensions

        /// <summary>
        /// The same delegate may be added twice and will then run twice; each RemoveHandler call
        /// removes one copy.
        /// </summary>
        internal void AddHandler(UIElement element, UIElementEventHandler value)
        {
            if (!this.handlersByInstance.ContainsKey(element))
            {
                this.handlersByInstance.Add(element, new List<object>());
            }

            this.handlersByInstance[element].Add(value);
        }

        internal void AddHandler<T>(UIElement element, UIElementEventHandler<T> value)
            where T : UIElementEventArgs
        {
            if (!this.handlersByInstance.ContainsKey(element))
            {
                this.handlersByInstance.Add(element, new List<object>());
            }

            this.handlersByInstance[element].Add(value);
        }

        internal void RemoveHandler(UIElement element, UIElementEventHandler value)
        {
            if (this.handlersByInstance.ContainsKey(element))
            {
                this.handlersByInstance[element].Remove(value);
            }
        }

        internal void RemoveHandler<T>(UIElement element, UIElementEventHandler<T> value)
            where T : UIElementEventArgs
        {
            if (this.handlersByInstance.ContainsKey(element))
            {
                this.handlersByInstance[element].Remove(value);
            }
        }

        /// <summary>
        /// Instance handlers run in the order they were added, over a copy of the list, so a
        /// handler may add or remove handlers for the same element without breaking the loop; such
        /// changes apply from the next Invoke. A delegate matching the plain handler type is tried
        /// before the generic one. The args' Handled flag is not checked here, so every handler is
        /// called.
        /// </summary>
        internal void Invoke<T>(UIElement element, T args)
            where T : UIElementEventArgs
        {
            if (this.handlersByInstance.ContainsKey(element))
            {
                foreach (var eventHandler in this.handlersByInstance[element].ToArray())
                {
                    if (eventHandler is UIElementEventHandler handler)
                    {
                        handler.Invoke(element, args);
                    }
                    else if (eventHandler is UIElementEventHandler<T> typeHandler)
                    {
                        typeHandler.Invoke(element, args);
                    }
                    else
                    {
                        Debug.LogWarning("not implemented.");
                    }
                }
            }

            // Class handlers run only after all instance handlers for the element have run.
            if (handlersByEvent.ContainsKey(this))
            {
                handlersByEvent[this].Invoke(element, args);
            }
        }

        #endregion
    }
}
