/*
 * Chooses a style for an element by its runtime type from a map filled through a set-only indexer.
 * With UseParentStyle set, the lookup also climbs the base types until one matches.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Controls
{
    public class ContainerStyleSelector : StyleSelector
    {
        private readonly Dictionary<Type, Style> styleByType = new Dictionary<Type, Style>();

        /// <summary>
        /// The setter uses Dictionary.Add, so assigning a style twice for the same type throws.
        /// </summary>
        public Style this[Type elementType] { set => styleByType.Add(elementType, value); }
        public bool UseParentStyle { get; set; }

        protected override Style OnSelect(FrameworkElement frameworkElement, object item)
        {
            for (Type type = frameworkElement.GetType(); type != null; type = type.BaseType)
            {
                if (styleByType.ContainsKey(type))
                    return styleByType[type];
                // Without UseParentStyle the loop stops after the exact runtime type.
                if (!UseParentStyle)
                    return null;
            }
            return null;
        }
    }
}
