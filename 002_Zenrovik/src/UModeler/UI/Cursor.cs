/*
 * Represents a named cursor. The name must not be null, and ToString returns it. Only this
 * assembly can construct a cursor.
 */
using System;

namespace Zenrovik.UModeler.UI
{
   

    public class Cursor
    {
        private readonly string name;

        internal Cursor(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
        }

        public override string ToString()
        {
            return name;
        }
    }
}
