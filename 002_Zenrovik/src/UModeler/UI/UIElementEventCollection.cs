/*
 * Keeps the events of one element type in a dictionary keyed by each event's FullName, so two
 * events with equal full names count as the same entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
    internal class UIElementEventCollection : IEnumerable<UIElementEvent>
    {
        private readonly Dictionary<string, UIElementEvent> eventByName = new Dictionary<string, UIElementEvent>();

        public UIElementEventCollection( Type elementType )
        {
            ElementType = elementType;
        }

        public void Add( UIElementEvent @event )
        {
            // Dictionary.Add throws ArgumentException when the FullName is already present.
            eventByName.Add( @event.FullName, @event );
        }

        public bool Contains( UIElementEvent @event )
        {
            return eventByName.ContainsKey( @event.FullName );
        }

        public void Remove( UIElementEvent @event )
        {
            // Removing an event whose FullName is absent does nothing.
            eventByName.Remove( @event.FullName );
        }

        public Type ElementType
        {
            get;
        }

        IEnumerator<UIElementEvent> IEnumerable<UIElementEvent>.GetEnumerator()
        {
            // Yields the stored events, and Dictionary gives no ordering guarantee.
            foreach( var kv in eventByName )
                yield return kv.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach( var kv in eventByName )
                yield return kv.Value;
        }
    }
}
