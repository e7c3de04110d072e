/*
 * Holds property setters for one owning object and element type, keyed by their UIElementProperty
 * and kept in insertion order. They are stored in an OrderedDictionary, so lookups work both by
 * property and by position, and each property appears at most once. The owner can Lock the
 * collection, and Add, Clear and Remove then throw until the same owner calls Unlock. Lookups and
 * enumeration still work while it is locked. Properties in the excluded list can never be added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
    public sealed class SetterCollection : IEnumerable<UIElementPropertySetter>, IEnumerable
    {
        private readonly Type elementType;
        private readonly object obj;

        /// <summary>
        /// Changes only through Lock and Unlock, and both require the object given at construction.
        /// </summary>
        private bool isLocked = false;
        private readonly OrderedDictionary setters = new OrderedDictionary();
        /// <summary>
        /// Stays empty unless the three-argument constructor supplies a list, so by default no
        /// property is rejected.
        /// </summary>
        private UIElementProperty[ ] excludedProperties = new UIElementProperty[ 0 ];

        public SetterCollection( Type elementType, object obj )
        {
            this.elementType = elementType ?? throw new ArgumentNullException( "elementType" );
            this.obj = obj ?? throw new ArgumentNullException( "obj" );
        }

        public SetterCollection( Type elementType, object obj, UIElementProperty[ ] excludedProperties )
        {
            this.elementType = elementType ?? throw new ArgumentNullException( "elementType" );
            this.obj = obj ?? throw new ArgumentNullException( "obj" );
            this.excludedProperties = excludedProperties ?? throw new ArgumentNullException( "excludedProperties" );
        }

        public void Lock( object obj )
        {
            if( isLocked )
                throw new InvalidOperationException( "already locked" );
            // The check uses object.Equals, so any argument equal to the owner passes, and a
            // second Lock in a row throws instead of nesting.
            if( false == object.Equals( this.obj, obj ) )
                throw new ArgumentException( "invalid obj", "obj" );

            this.isLocked = true;
        }

        public void Unlock( object obj )
        {
            if( false == isLocked )
                throw new InvalidOperationException( "already unlocked" );
            if( false == object.Equals( this.obj, obj ) )
                throw new ArgumentException( "invalid obj", "obj" );

            this.isLocked = false;
        }

        public void Add( UIElementPropertySetter setter )
        {
            if( isLocked )
                throw new InvalidOperationException( "locked" );
            if( null == setter )
                throw new ArgumentNullException( "setter" );
            // The check runs before insertion, and the message names the rejected property.
            if( this.excludedProperties.Contains( setter.Property ) )
                throw new ArgumentException( string.Format( "'{0}' 속성은 Setter 로 사용할 수 없습니다.", setter.Property ), "setter" );

            // OrderedDictionary.Add throws ArgumentException if a setter for the same property is
            // already stored, so replacing one needs Remove first.
            setters.Add( setter.Property, setter );
        }

        public void Add( UIElementProperty property, object value )
        {
            if( isLocked )
                throw new InvalidOperationException( "locked" );
            if( null == property )
                throw new ArgumentNullException( "property" );
            // This repeats the exclusion check so that it fails on the property argument before a
            // setter is built, and the inner Add checks again.
            if( this.excludedProperties.Contains( property ) )
                throw new ArgumentException( string.Format( "'{0}' 속성은 Setter 로 사용할 수 없습니다.", property ), "property" );

            Add( new UIElementPropertySetter( property, value ) );
        }

        public void Clear()
        {
            if( isLocked )
                throw new InvalidOperationException( "locked" );

            setters.Clear();
        }

        public bool Contains( UIElementPropertySetter setter )
        {
            // A linear scan compares stored setters with Object.Equals, unlike the property
            // overload, which is a keyed lookup.
            foreach( UIElementPropertySetter value in setters.Values )
            {
                if( Object.Equals( value, setter ) )
                    return true;
            }
            return false;
        }

        public bool Contains( UIElementProperty property )
        {
            return setters.Contains( property );
        }

        public void Remove( UIElementProperty property )
        {
            if( isLocked )
                throw new InvalidOperationException( "locked" );
            if( null == property )
                throw new ArgumentNullException( "property" );
            
            // The OrderedDictionary indexer returns null for a missing key, so removing an absent
            // property does nothing.
            if( setters[ property ] is UIElementPropertySetter setter )
                setters.Remove( property );
        }

        public UIElementPropertySetter this[ int index ]
        {
            // Position follows insertion order, and OrderedDictionary throws for an index outside
            // 0 to Count - 1.
            get { return setters[ index ] as UIElementPropertySetter; }
        }

        public UIElementPropertySetter this[ UIElementProperty property ]
        {
            // Returns null when no setter is stored for the property.
            get { return setters[ property ] as UIElementPropertySetter; }
        }

        public int Count
        {
            get { return setters.Count; }
        }

        public bool IsLocked
        {
            get { return isLocked; }
        }

        IEnumerator<UIElementPropertySetter> IEnumerable<UIElementPropertySetter>.GetEnumerator()
        {
            // Yields values in insertion order and skips any value that is not a setter.
            foreach( object value in setters.Values )
            {
                if( value is UIElementPropertySetter setter )
                    yield return setter;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach( object value in setters.Values )
            {
                if( value is UIElementPropertySetter setter )
                    yield return setter;
            }
        }
    }
}
