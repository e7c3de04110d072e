/*
 * Adds lookup by channel name to a selectable observable collection of paint channels, matching
 * names exactly.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime.Collections;

namespace Zenrovik.CyneZa.Runtime
{
    public sealed class TexturePaintChannelCollection : SelectableObservableCollection<TexturePaintChannel>
    {
        public TexturePaintChannelCollection(IList<TexturePaintChannel> channelList) : base(channelList)
        { }

        public bool Contains(string channelName)
            => this.Any(item => item.name == channelName);

        /// <summary>
        /// Returns the first channel with that name and throws ArgumentException when none matches.
        /// </summary>
        public TexturePaintChannel this[string channelName] =>
            this.FirstOrDefault(item => item.name == channelName) ?? throw new ArgumentException($"Channel '{channelName}' does not exist.");
    }
}
