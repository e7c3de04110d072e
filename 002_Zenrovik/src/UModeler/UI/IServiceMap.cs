/*
 * Lists the service types that a map provides.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
    public interface IServiceMap
    {
        IEnumerable<Type> ServiceTypes { get; }
    }
}
