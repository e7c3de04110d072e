/*
 * Identifies an item by an integer index and a non-null name. Equality and hashing use both
 * values, and the text form is just the name.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    internal struct CommandItemInfo
    {
        public CommandItemInfo( int index, string name )
        {
            Index = index;
            // A null name is rejected here, so Equals, GetHashCode and ToString can use Name
            // without null checks.
            Name = name ?? throw new ArgumentNullException( nameof( name ) );
        }

        public override string ToString()
        {
            return Name;
        }

        public override int GetHashCode()
        {
            return Index.GetHashCode() ^ Name.GetHashCode();
        }

        public override bool Equals( object obj )
        {
            if( obj is CommandItemInfo )
            {
                var other = ( CommandItemInfo )obj;
                return Index == other.Index && Name == other.Name;
            }

            // Any object that is not a CommandItemInfo falls back to ValueType equality, which
            // returns false when the types differ.
            return base.Equals( obj );
        }

        public string Name { get; set; }
        public int    Index { get; }
    }
}
