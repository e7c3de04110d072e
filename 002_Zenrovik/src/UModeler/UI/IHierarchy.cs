/*
 * Tree node contract: parent, depth, children, and an expand flag with expanded and collapsed
 * events.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
    public interface IHierarchy
    {
        IHierarchy Parent { get; }
        int Depth { get; }

        IEnumerable<IHierarchy> Childs { get; }

        bool IsExpanded { get; set; }

        event EventHandler Expanded;
        event EventHandler Collapsed;
    }
}
